using System;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Exceptions
{
    /// <summary>
    /// A wrapper exception for when something escapes from the error reporting
    /// (which would be really bad!)
    /// 
    /// When it is unexpected to catch the exception but error reporting is already
    /// in a failed state, throw a new instance of this exception.
    /// This will prevent an error reporting infinite loop.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal class ErrorReporterWrapperException : Exception
    {
        /// <summary>
        /// The escaped exception stays as InnerException, so it remains visible wherever this
        /// wrapper ends up.
        /// </summary>
        public ErrorReporterWrapperException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
