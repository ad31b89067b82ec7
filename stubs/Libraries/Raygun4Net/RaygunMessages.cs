// Stand-in for the Raygun4Net client library (Mindscape.Raygun4Net), which no registry serves.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunMessage
    {
        public DateTime OccurredOn { get; set; }
        public RaygunMessageDetails Details { get; set; }
    }

    public class RaygunMessageDetails
    {
        public string MachineName { get; set; }
        public string Version { get; set; }
        public string GroupingKey { get; set; }
        public RaygunErrorMessage Error { get; set; }
        public IList<string> Tags { get; set; }
        public IDictionary UserCustomData { get; set; }
        public RaygunIdentifierMessage User { get; set; }
    }

    /// <summary>
    /// The exception as text: its class, message, stack trace and data, then its inner exception.
    /// </summary>
    public class RaygunErrorMessage
    {
        public string ClassName { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// In this stub the trace is the exception's own StackTrace text; Raygun4Net itself sends a
        /// list of parsed frame objects, one per line of the trace.
        /// </summary>
        public string StackTrace { get; set; }
        public IDictionary Data { get; set; }
        public RaygunErrorMessage InnerError { get; set; }

        internal static RaygunErrorMessage From(Exception exception)
        {
            return exception == null ? null : new RaygunErrorMessage
            {
                ClassName = exception.GetType().FullName,
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                Data = exception.Data,
                InnerError = From(exception.InnerException)
            };
        }
    }

    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; }
        public string Email { get; set; }
        public bool IsAnonymous { get; set; }
    }

    public class RaygunCustomGroupingKeyEventArgs : EventArgs
    {
        public RaygunCustomGroupingKeyEventArgs(Exception exception, RaygunMessage message)
        {
            Exception = exception;
            Message = message;
        }

        public Exception Exception { get; }
        public RaygunMessage Message { get; }
        public string CustomGroupingKey { get; set; }
    }

    public class RaygunSendingMessageEventArgs : EventArgs
    {
        public RaygunSendingMessageEventArgs(RaygunMessage message)
        {
            Message = message;
        }

        public RaygunMessage Message { get; }
    }
}
