using System;
using System.Linq;
using log4net;
using log4net.Appender;

namespace ZalriLio.SqlPrompt.Core.Logging
{
    /// <summary>
    /// The product's loggers, over log4net as the add-in configures it.
    /// </summary>
    public static class LogService
    {
        private const int FlushTimeoutMilliseconds = 5000;

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }

        /// <summary>
        /// Writes out whatever buffering appenders still hold, so the log file is complete.
        /// </summary>
        public static void FlushAllBuffers()
        {
            LogManager.Flush(FlushTimeoutMilliseconds);
        }

        /// <summary>
        /// The file of the first configured file appender, or null when there is none.
        /// </summary>
        public static string GetFileAppenderPath()
        {
            return LogManager.GetAllRepositories()
                .SelectMany(repository => repository.GetAppenders())
                .OfType<FileAppender>()
                .FirstOrDefault()?.File;
        }
    }
}
