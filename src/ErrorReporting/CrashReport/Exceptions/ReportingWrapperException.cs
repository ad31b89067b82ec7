/*
 * Carries the original crash as InnerException and the failure from sending its report as
 * ReportingException, so both travel together in one fallback report.
 */
using System;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport.Exceptions
{
    internal class ReportingWrapperException : Exception
    {
        public ReportingWrapperException(string message, Exception innerException, Exception reportingException) : base(message, innerException)
        {
            ReportingException = reportingException;
        }
        public Exception ReportingException { get; }
    }
}
