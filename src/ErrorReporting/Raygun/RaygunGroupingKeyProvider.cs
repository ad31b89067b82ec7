using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Exceptions;
using ZalriLio.SqlPrompt.Core.Extensions;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun
{
    /// <summary>
    /// Builds Raygun grouping keys from exception information and stack frames.
    /// </summary>
    public static class RaygunGroupingKeyProvider
    {
        #region Constants

        internal const char NamespaceSeparator = '.';
        internal const char CompactNamespaceSeparator = '-';
        internal const char GroupingKeySeparator = '@';
        internal const int DefaultCharacterLimit = 99;
        private const string DefaultStackFrameString = "Unknown";

        private const int HashLength = 8;

        /// <summary>
        /// Example: a prefix of "ZalriLio" yields the internal prefixes "ZalriLio." and "ZalriLio-".
        /// </summary>
        private static readonly string s_ZalrilioAssemblyPrefix = typeof(RaygunGroupingKeyProvider).GetNamespacePrefix();

        private static readonly IEnumerable<string> s_InternalNamespacePrefixes = new List<string>
        {
            // Namespace prefixes of internal code, e.g. ZalriLio.*, ZalriLio-*.
            $"{s_ZalrilioAssemblyPrefix}{NamespaceSeparator}", $"{s_ZalrilioAssemblyPrefix}{CompactNamespaceSeparator}"
        };

        #endregion

        /// <summary>
        /// Not synchronised; registration during concurrent key creation is unguarded.
        /// </summary>
        private static readonly IDictionary<Type, Func<Exception, string>> s_CustomExceptionInformationHandlerMap = new Dictionary<Type, Func<Exception, string>>();

        /// <summary>
        /// Create a grouping key to be used for custom grouping in Raygun.
        /// Grouping keys are used to group errors that are semantically the same even if they are not exactly the same.  For example, they may differ in their code line numbers.
        /// As the grouping key is given by the client application, it is possible to refine how Raygun classifies errors by changes to this format.
        ///
        /// The key is 'segmented' into multiple components:
        /// - Exception info
        ///   - Provided by GetExceptionCustomInformation and is specific to the exception type.  It typically includes its name and any error code.
        /// - Specific stack trace method and containing namespace
        ///   - The innermost method of the stack trace.
        /// - Top-level stack trace method and containing namespace
        ///   - The last stack frame that corresponds to a known internal namespace, or the outermost method if none were found.
        ///
        /// The provided method achieves this by the following:
        /// - First remove all whitespace from the custom exception information.  This prevents whitespace variations of the same exception causing grouping discrepencies.
        /// - Construct sections of the grouping key joined by a '@' character.
        /// - Truncate the grouping key if the total number of characters exceeds the limit.  If it overruns, end with a '_' and a truncated SHA1 hash of the full grouping key.
        /// </summary>
        /// <param name="exception">The exception for which to create the grouping key</param>
        /// <param name="characterLimit">The maximum number of characters a grouping key may contain.  This is a limit imposed by Raygun, but also provided to allow establishment of differing grouping key formats.</param>
        /// <returns>A non-empty string containing the grouping key</returns>
        internal static string CreateGroupingKey(Exception exception, int characterLimit = DefaultCharacterLimit)
        {
            var exceptionInformation = GetExceptionCustomInformation(exception).RemoveAllWhitespace();
            // Frames come from the innermost exception, while the information part comes from the
            // outer exception after unwrapping.
            var stackTrace = exception.GetInnermostException().GetStackTraceFrames();

            var stackMethodNames = stackTrace.Select(ConvertStackFrameToString).ToList();
            var specificMethodNamespaceName = GetSpecificExceptionSite(stackMethodNames);
            var applicationContextMethodNamespaceName = GetApplicationContext(stackMethodNames);

            // Avoid double-logging the application context if the specific is the same
            applicationContextMethodNamespaceName = specificMethodNamespaceName.Equals(applicationContextMethodNamespaceName)
                ? string.Empty
                : $"{GroupingKeySeparator}{applicationContextMethodNamespaceName}";

            var groupingKey = $"{exceptionInformation}{GroupingKeySeparator}{specificMethodNamespaceName}{applicationContextMethodNamespaceName}";

            return ApplyCharacterLimit(groupingKey, characterLimit);
        }

        /// <summary>
        /// Register a callback to provide custom exception information for a given exception.  This is helpful if the default, the exception type and integer code, is not specific enough.
        /// </summary>
        /// <param name="exceptionType">The exception for which to provide custom information.</param>
        /// <param name="exceptionInformationRetrieval">The specified callback to retrieve string information from an exception instance matching the exceptionType specified otherwise.</param>
        public static void RegisterCustomExceptionInformationHandler(Type exceptionType, Func<Exception, string> exceptionInformationRetrieval)
        {
            // The first registration for a type wins; later ones are silently ignored.
            if (!s_CustomExceptionInformationHandlerMap.ContainsKey(exceptionType))
            {
                s_CustomExceptionInformationHandlerMap.Add(exceptionType, exceptionInformationRetrieval);
            }
        }

        private static string GetExceptionCustomInformation(Exception exception)
        {
            // for custom errors use the inner exception
            if (exception is ErrorReporterWrapperException)
            {
                exception = exception.InnerException;
            }

            Type exceptionType = exception.GetType();

            // If custom information has been registered for this exception type, use it...
            if (s_CustomExceptionInformationHandlerMap.ContainsKey(exceptionType))
            {
                return s_CustomExceptionInformationHandlerMap[exceptionType].Invoke(exception);
            }

            string name = exceptionType.Name;

            // ... otherwise, we have our defaults: the exception error code for SQL exceptions and just the type name for everything else.
            if (exception is SqlException)
            {
                // Example: "SqlException" with number 1205 becomes "SqlException1205".
                name += ((SqlException)exception).Number;
            }

            return name;
        }

        /// <summary>
        /// Get the stack information for the outermost method in an internal namespace, or the outermost method if none were found.
        /// </summary>
        /// <param name="stackMethodNames">The full stack trace.</param>
        /// <returns>The methodname and namespace string combined in the format Namespace.MethodName</returns>
        private static string GetApplicationContext(IList<string> stackMethodNames)
        {
            // Contains, not StartsWith, so a prefix anywhere in the frame string matches; the last
            // match is the outermost frame.
            return stackMethodNames.LastOrDefault(methodName => s_InternalNamespacePrefixes.Any(prefix => methodName.Contains(prefix)))
                   ?? stackMethodNames.LastOrDefault()
                   ?? DefaultStackFrameString;
        }

        /// <summary>
        /// Get the stack information for the innermost method the exception was thrown in.
        /// This may be the specific issue site, or may actually be a framework method.
        /// </summary>
        /// <param name="stackMethodNames">The full stack trace.</param>
        /// <returns>The specific methodname and namespace string combined in the format Namespace.MethodName</returns>
        private static string GetSpecificExceptionSite(IEnumerable<string> stackMethodNames)
        {
            return stackMethodNames.FirstOrDefault() ?? DefaultStackFrameString;
        }

        private static string ConvertStackFrameToString(StackFrame stackFrame)
        {
            // A method with no declaring type gives a leading separator, for example ".Main".
            return $"{GetCompactMethodNamespaceName(stackFrame.GetMethod().DeclaringType?.FullName)}{NamespaceSeparator}{stackFrame.GetMethod().Name}";
        }

        /// <summary>
        /// Compact a namespace so that the key stays short.
        /// 
        /// In short, this converts the 3+ part namespace: ZalriLio.UsageReporting.ErrorReporting
        /// To be a truncated 2 part namespace: ZalriLio-ErrorReporting
        /// </summary>
        /// <returns></returns>
        private static string GetCompactMethodNamespaceName(string fullNamespace)
        {
            if (string.IsNullOrEmpty(fullNamespace))
            {
                return string.Empty;
            }

            var namespaceParts = fullNamespace.Split(NamespaceSeparator);
            if (namespaceParts.Length <= 2)
            {
                return fullNamespace;
            }

            // Only the first and last parts are kept, so different middle namespaces collapse
            // together.
            return $"{namespaceParts[0]}{CompactNamespaceSeparator}{namespaceParts[namespaceParts.Length - 1]}";
        }

        /// <summary>
        /// Apply a character limit if needed (for instance because of Raygun limits, but this also protects against huge keys for aggregations which enumerate custom groupings).
        /// If limit hit, truncate and append '_' + 8 chars of the SHA1 hashed full grouping key to ensure uniqueness.
        /// </summary>
        /// <param name="groupingKey"></param>
        /// <param name="characterLimit"></param>
        /// <returns></returns>
        private static string ApplyCharacterLimit(string groupingKey, int characterLimit)
        {
            // The caller must give a limit of at least 9, or Substring throws.
            if (groupingKey.Length <= characterLimit)
            {
                return groupingKey;
            }

            // Example: with limit 99 this gives 90 characters, then "_" and 8 hash characters,
            // totalling exactly 99.
            var trimmedKey = groupingKey.Substring(0, characterLimit - HashLength - 1);
            var hash = ComputeHash(groupingKey).Substring(0, HashLength);
            return trimmedKey + "_" + hash;
        }

        internal static string ComputeHash(string text)
        {
            using (var hashAlgorithm = new SHA1CryptoServiceProvider())
            {
                byte[] byteArray = Encoding.UTF8.GetBytes(text);

                // Base64 of the 20-byte SHA1 hash is 28 characters, so taking 8 always fits; the
                // hash may contain "+" or "/".
                return Convert.ToBase64String(hashAlgorithm.ComputeHash(byteArray));
            }
        }
    }
}
