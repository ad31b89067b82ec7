using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ZalriLio.SqlPrompt.Core.Extensions
{
    public static class ExceptionExtensions
    {
        private const string PromptNamespace = "ZalriLio.SqlPrompt";
        private const string CodeGuardNamespace = "ZalriLio.CodeGuard";

        /// <summary>
        /// True when any frame of the exception's stack trace runs in the CodeGuard namespaces.
        /// </summary>
        public static bool IsCodeGuardException(this Exception exception) => HasFrameInNamespace(exception, CodeGuardNamespace);

        /// <summary>
        /// True when any frame of the exception's stack trace runs in the product's namespaces.
        /// </summary>
        public static bool IsPromptException(this Exception exception) => HasFrameInNamespace(exception, PromptNamespace);

        public static Exception GetInnermostException(this Exception exception)
        {
            while (exception.InnerException != null)
                exception = exception.InnerException;

            return exception;
        }

        /// <summary>
        /// The frames of the exception's own stack trace, innermost first; none when it was never
        /// thrown.
        /// </summary>
        public static IEnumerable<StackFrame> GetStackTraceFrames(this Exception exception)
        {
            return new StackTrace(exception, false).GetFrames() ?? new StackFrame[0];
        }

        private static bool HasFrameInNamespace(Exception exception, string namespacePrefix)
        {
            return exception.GetStackTraceFrames().Any(frame =>
                frame.GetMethod()?.DeclaringType?.Namespace?.StartsWith(namespacePrefix, StringComparison.OrdinalIgnoreCase) == true);
        }
    }
}
