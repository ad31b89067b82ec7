// Stand-in for the maker's usage client library (ZalriLio.Usage.Client), which no registry serves.
using System;

namespace ZalriLio.Usage.Client
{
    /// <summary>
    /// Where the usage client writes what it does and what fails.
    /// </summary>
    public sealed class DefaultUsageLogger
    {
        private readonly Action<string> _log;
        private readonly Action<string, Exception> _logError;

        public DefaultUsageLogger(Action<string> log, Action<string, Exception> logError)
        {
            _log = log;
            _logError = logError;
        }

        internal void Log(string message) => _log(message);

        internal void LogError(string message, Exception exception) => _logError(message, exception);
    }
}
