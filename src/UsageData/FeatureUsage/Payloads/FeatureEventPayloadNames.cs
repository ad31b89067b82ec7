/*
 * Key names used in feature-usage event payloads. The string values, not the constant names, are
 * what reach the report.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage.Payloads
{
    public static class FeatureEventPayloadNames
    {
        /// <summary>
        /// The values mix camelCase and snake_case as they stand; changing a value changes the key
        /// that consumers receive.
        /// </summary>
        public const string IssueCode = "issueCode";
        public const string IssueOptions = "issueOptions";
        public const string SnippetName = "name";
        public const string SnippetSearchText = "search_text";
        public const string OriginMenu = "origin_menu";
        public const string SnippetManager = "snippet_manager";
        public const string AnalysisDetailsPanel = "analysis_details_panel";
        public const string AnalysisSettings = "analysis_settings";
        public const string SelectedValue = "selected_value";
        public const string Count = "count";
        public const string ContextMenu = "context_menu";
        public const string ServerVersion = "server_version";
        public const string IsLinkedServer = "is_linkedserver";
        public const string JoinStatementType = "join_type";
    }
}
