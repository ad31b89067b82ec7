/*
 * The logging calls the product uses: verbose text, and warnings or errors with an exception.
 */
using System;

namespace ZalriLio.SqlPrompt.Logging
{
    public interface ILog
    {
        void Verbose(string message);
        void Warn(Exception exception, string message);
        void Error(Exception exception, string message);
    }
}
