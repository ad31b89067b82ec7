/*
 * Hands out ILog loggers named after the class that calls GetLogger, each wrapping a log4net
 * ILogger that writes at Verbose, Warn or Error level.
 */
using System;
using System.Diagnostics;
using log4net.Core;

namespace ZalriLio.SqlPrompt.Logging
{
    /// <summary>
    /// Loggers named after the class that asks for one, writing through log4net.
    /// </summary>
    public static class LogService
    {
        public static ILog GetLogger()
        {
            // StackFrame(1) is the caller of GetLogger, so call it directly from the class that
            // wants the logger; going through a helper would name the helper's class instead.
            var callingType = new StackFrame(1).GetMethod().DeclaringType;
            return new Log4NetLog(log4net.LogManager.GetLogger(callingType).Logger);
        }

        private sealed class Log4NetLog : ILog
        {
            /// <summary>
            /// Given to log4net as the wrapper type, so log4net skips this class's frames when it
            /// finds the caller's location.
            /// </summary>
            private static readonly Type s_DeclaringType = typeof(Log4NetLog);
            private readonly ILogger _logger;

            public Log4NetLog(ILogger logger)
            {
                _logger = logger;
            }

            public void Verbose(string message) => _logger.Log(s_DeclaringType, Level.Verbose, message, null);

            public void Warn(Exception exception, string message) => _logger.Log(s_DeclaringType, Level.Warn, message, exception);

            public void Error(Exception exception, string message) => _logger.Log(s_DeclaringType, Level.Error, message, exception);
        }
    }
}
