using System;
using System.Collections.Generic;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun
{
    /// <summary>
    /// Considers two exceptions to be equal if they have the same type and stack trace.
    /// </summary>
    internal class RaygunExceptionComparer : IEqualityComparer<Exception>
    {
        /// <summary>
        /// Two nulls are unequal; exceptions never thrown have null stack traces and can still
        /// match by type.
        /// </summary>
        public bool Equals(Exception source, Exception target)
        {
            return source != null && target != null && source.GetType() == target.GetType() && source.StackTrace == target.StackTrace;
        }

        public int GetHashCode(Exception obj)
        {
            // A null stack trace hashes as 0, consistent with Equals comparing null traces as
            // equal.
            return obj.GetType().GetHashCode() ^ (obj.StackTrace?.GetHashCode() ?? 0);
        }
    }
}
