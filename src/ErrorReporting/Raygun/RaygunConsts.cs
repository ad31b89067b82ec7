/*
 * Fixed keys, labels and tags for crash reports. The Field strings name entries in a report's
 * custom data, the Tag strings label reports, and SizeFloatingPrecision sets the number of
 * decimals in the payload size text. These values appear in the reports themselves, so changing
 * one changes report contents and how past reports match.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun
{
    internal static class RaygunConsts
    {
        public const string ClrVersionField = "CLR Version";
        public const string CommandLineField = "Command Line";
        public const string CountryField = "Country (estimate)";
        public const string CurrentDirectoryField = "Current Directory";
        /// <summary>
        /// The grouping key is stored under CustomGroupingKeyField only when a message has no
        /// custom data yet; otherwise it goes under GroupingKeyField.
        /// </summary>
        public const string CustomGroupingKeyField = "CustomGroupingKey";
        public const string GroupingKeyField = "GroupingKey";
        /// <summary>
        /// The count in this label is plain text; nothing here ties it to how many log lines are
        /// collected.
        /// </summary>
        public const string LastXLogLinesField = "Last Log Lines (75)";
        /// <summary>
        /// This entry is the first one replaced by a redaction note when the service answers 413
        /// (payload too large); the log lines entry is replaced next.
        /// </summary>
        public const string LoadedAssembliesField = "Loaded Assemblies (Name|Location|ProductVersion)";
        public const string MainModuleField = "Main Module";
        public const string MainModuleRuntimeField = "Main Module Runtime";
        public const string MessagePayloadSizeField = "Message Payload Size (estimate)";
        public const string OsVersionStringField = "OS Version (string)";
        public const string ScriptCharacterCountField = "Script Character Count";
        public const string ScriptSizeField = "Script Size (UTF-8)";
        public const string TimeZoneField = "Timezone";
        public const string UserDescriptionField = "User Description";
        public const string UserDomainNameField = "User Domain";
        public const string UserNameField = "User Name";

        public const string ZalrilioEndpointTag = "ZalrilioEndpoint";
        public const string SqlPromptTag = "SqlPrompt";
        public const string CustomDataTag = "CustomData";
        public const string UserDescriptionTag = "UserDescription";
        public const string PromptExceptionTag = "PromptException";
        public const string CodeGuardExceptionTag = "CodeGuardException";
        public const string OtherExceptionTag = "OtherException";
        public const string UserHasEmailTag = "UserHasEmail";
        public const string ShownToUserTag = "ShownToUser";
        public const string SentSilentlyTag = "SentSilently";
        public const string RateLimitedTag = "RateLimited";

        public const string MissingField = "Missing Field";
        /// <summary>
        /// Used as the only tag on fallback reports, not as a custom data key.
        /// </summary>
        public const string ExceptionReportingFailField = "Exception reporting failure";

        public const int SizeFloatingPrecision = 2; // two decimal places
    }
}
