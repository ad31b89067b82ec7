/*
 * Builds feature-usage event objects: each public static field is a delegate that, when invoked,
 * pairs a fixed dotted event name with an optional payload dictionary and the host environment
 * held in s_HostEnvironment. All delegates but TrialStatus build their event through the two
 * private Create overloads. TrialStatus constructs NonSendingFeatureUsageEventType directly. The
 * host environment is read on every invocation, not captured when the fields are initialized, so
 * SetHostEnvironment must run before events are built; events made earlier receive
 * HostEnvironment.Unknown. Payloads come in four shapes: none, a caller-supplied dictionary, an
 * IFeatureReportingPayload flattened by ToDictionary, or a dictionary assembled here from typed
 * arguments or an options object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriLio.SqlPrompt.Metadata.Options;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage
{
    /**
     * Creates event types for feature usage.
     */
    public static class FeatureUsageEventTypeFactory
    {
        /// <summary>
        /// Stores the host environment that every later delegate invocation passes to its event.
        /// The guard tests the stored value against Unknown rather than keeping a separate flag. A
        /// second call therefore throws only once a value other than Unknown has been stored.
        /// Calling with Unknown leaves the field open to be set again.
        /// </summary>
        public static void SetHostEnvironment(HostEnvironment environment)
        {
            // Example: the first call with a known environment passes because the field still
            // holds its initial Unknown. A second call finds that value and throws
            // InvalidOperationException, and the first value stays in place.
            if (s_HostEnvironment != HostEnvironment.Unknown)
                throw new InvalidOperationException("Cannot re-set host environment");
            // Takes effect only for delegates invoked from here on; event objects constructed
            // earlier were already given the previous value.
            s_HostEnvironment = environment;
        }

        /// <summary>
        /// Parameterless delegates like this one call Create with only the event name, so the
        /// payload parameter takes its null default. Each invocation returns a new event object.
        /// The string is the event name handed to the event, so editing it changes what this field
        /// reports, while renaming the field does not.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> AliasCustomAliasCreated = () =>
            Create("assigncustomalias.created");

        public static readonly Func<FeatureUsageEventType> AliasCustomAliasDeleted = () =>
            Create("assigncustomalias.deleted");

        public static readonly Func<FeatureUsageEventType> AliasCustomAliasEdited = () =>
            Create("assigncustomalias.edited");

        public static readonly Func<FeatureUsageEventType> AliasPrefixIgnoredCreated = () =>
            Create("prefixignore.created");

        public static readonly Func<FeatureUsageEventType> AliasPrefixIgnoredDeleted = () =>
            Create("prefixignore.deleted");

        public static readonly Func<FeatureUsageEventType> AliasPrefixIgnoredEdited = () =>
            Create("prefixignore.edited");

        /// <summary>
        /// No payload, so the event records only that the link was clicked and nothing about which
        /// update or version was shown.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> CheckForUpdatesDetailsLinkClicked = () =>
            Create("checkforupdates.details.clicked");

        /// <summary>
        /// The enable and disable events for code analysis as a whole carry no payload, unlike the
        /// per-issue events further down, which take a dictionary.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> CodeAnalysisDisabled = () =>
            Create("codeanalysis.disabled");

        public static readonly Func<FeatureUsageEventType> CodeAnalysisEnabled = () =>
            Create("codeanalysis.enabled");

        /// <summary>
        /// The field name and the event name string are independent; the reported name is
        /// "codeanalysis.listofissues.exportopen", whatever the field is called.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> CodeAnalysisListOfIssuesExporting = () =>
            Create("codeanalysis.listofissues.exportopen");

        public static readonly Func<FeatureUsageEventType> FindInvalidObjectsInvoked = () =>
            Create("findinvalidobjects.invoked");

        public static readonly Func<FeatureUsageEventType> FindInvalidObjectsRefreshed = () =>
            Create("findinvalidobjects.refreshed");

        /// <summary>
        /// Refactoring events are split by shape: this one has no payload, while
        /// RefactoringUnicodeStringUsed takes a caller-built dictionary.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> InsertIntoUpdateRefactoring = () =>
            Create("refactoring.insertintoupdate.used");

        public static readonly Func<FeatureUsageEventType> LatestReleaseNotesPageVisited = () =>
            Create("latestreleasenotespage.visited");

        public static readonly Func<FeatureUsageEventType> ProductLearningPageVisited = () =>
            Create("productlearningpage.visited");

        /// <summary>
        /// The three result-command events carry no payload; only the fact of invocation is
        /// recorded.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> ResultCommandsCopyAsInClauseInvoked = () =>
            Create("resultcommands.copyasinclause.invoked");

        public static readonly Func<FeatureUsageEventType> ResultCommandsOpenInExcelInvoked = () =>
            Create("resultcommands.openinexcel.invoked");

        public static readonly Func<FeatureUsageEventType> ResultCommandsScriptAsInsertInvoked = () =>
            Create("resultcommands.scriptasinsert.invoked");

        public static readonly Func<FeatureUsageEventType> SuggestFeaturePageVisited =
            () => Create("suggestfeaturepage.visited");

        /// <summary>
        /// Pairs with SuggestionsEnabled near the end, which, unlike this one, takes an
        /// IFeatureReportingPayload and so carries extra data.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> SuggestionsDisabled = () => Create("suggestions.disabled");

        public static readonly Func<FeatureUsageEventType> SummarizeScriptInvoked = () =>
            Create("summarizescript.invoked");

        public static readonly Func<FeatureUsageEventType> SupportForumsPageVisited =
            () => Create("supportforumspage.visited");

        /// <summary>
        /// The tab colour events carry no payload, so the environment name or colour involved is
        /// not part of the event.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> TabColorEnvironmentAdded = () =>
            Create("tabcolor.environmentadded");

        public static readonly Func<FeatureUsageEventType> TabColorEnvironmentColorChanged = () =>
            Create("tabcolor.environmentcolorchanged");

        public static readonly Func<FeatureUsageEventType> TabColorEnvironmentRemoved = () =>
            Create("tabcolor.environmentremoved");

        public static readonly Func<FeatureUsageEventType> TabColorEnvironmentSwitched = () =>
            Create("tabcolor.environmentswitched");

        /// <summary>
        /// Tab history events split between these payload-free ones and TabHistoryClosedTabRestored
        /// and TabHistoryStarredStateToggled, which take a dictionary.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> TabHistoryOpened = () =>
            Create("tabhistory.opened");

        public static readonly Func<FeatureUsageEventType> TabHistoryOpenTabSwitchedTo = () =>
            Create("tabhistory.opentabswitchedto");

        public static readonly Func<FeatureUsageEventType> WelcomeWindowOpened = () =>
            Create("welcomewindow.opened");

        /// <summary>
        /// Import and export are separate names with no payload, so the settings content and file
        /// location are not part of either event.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> SettingsImported = () =>
            Create("settings.imported");

        public static readonly Func<FeatureUsageEventType> SettingsExported = () =>
            Create("settings.exported");
        
        /// <summary>
        /// The three style events carry no payload, so which style was created, edited or deleted
        /// is not recorded. ActiveFormattingStyleChanged is the style event that carries a name.
        /// </summary>
        public static readonly Func<FeatureUsageEventType> CreatedNewStyle =
            () => Create("formatting.newstylecreated");

        public static readonly Func<FeatureUsageEventType> StyleEdited =
            () => Create("formatting.styleedited");

        public static readonly Func<FeatureUsageEventType> StyleDeleted =
            () => Create("formatting.styledeleted");

        /// <summary>
        /// Delegates taking IDictionary&lt;string, object&gt; hand the caller's dictionary to the
        /// first Create overload. Create makes no copy, and a null argument gives an event with a
        /// null payload. Keys and value types are entirely up to the caller.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType>
            AutoRefreshSuggestionsStatus =
                reportingPayload => Create("experimentalfeatures.refreshsugesstionsautomatically.status",
                    reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType>
            ChangeKeyboardShortcutForCamelCaseStatus =
                reportingPayload =>
                    Create("experimentalfeatures.changekeyboardshortcutforcamelcase.status", reportingPayload);

        /// <summary>
        /// The caller decides which documentation entry is described; this delegate adds no keys of
        /// its own.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType>
            CodeAnalysisDocumentationOpened =
                reportingPayload => Create("codeanalysis.documentation.opened", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> CodeAnalysisIssueAutofixed =
            reportingPayload => Create("codeanalysis.issue.autofixed", reportingPayload);

        /// <summary>
        /// The per-issue events for disabling, enabling, inspecting and autofixing share one shape:
        /// fixed name, caller-built dictionary. Nothing here checks that an issue identifier is
        /// present.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> CodeAnalysisIssueDisabled =
            reportingPayload => Create("codeanalysis.issue.disabled", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> CodeAnalysisIssueEnabled =
            reportingPayload => Create("codeanalysis.issue.enabled", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> CodeAnalysisIssueInspected =
            reportingPayload => Create("codeanalysis.issue.inspected", reportingPayload);

        /// <summary>
        /// Plural "issues.changed" is a different event name from the singular per-issue events
        /// above; both are passed through with the caller's dictionary.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> CodeAnalysisIssuesChanged =
            reportingPayload => Create("codeanalysis.issues.changed", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType>
            CodeAnalysisListOfIssuesHighlightIssue =
                reportingPayload => Create("codeanalysis.listofissues.highlight", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType>
            CodeAnalysisListOfIssuesOpened =
                reportingPayload => Create("codeanalysis.listofissues.opened", reportingPayload);

        /// <summary>
        /// Despite the field name, this delegate adds no timing values; any timings must already be
        /// in the dictionary the caller passes.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> DatabaseCachedWithTimings =
            reportingPayload => Create("database.cached", reportingPayload);

        /// <summary>
        /// A status-style event: the dictionary is expected to describe current state rather than a
        /// single action, but nothing here enforces its content.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> FilterStatus =
            reportingPayload => Create("suggestionsfilter.status", reportingPayload);

        /// <summary>
        /// Formatting invocation details come entirely from the caller's dictionary; the active
        /// style name is reported separately by ActiveFormattingStyleChanged.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> FormattingInvoked =
            reportingPayload => Create("formatting.invoked", reportingPayload);

        /// <summary>
        /// Wraps one style name in a new one-entry dictionary under the key "style". For example,
        /// passing "MyStyle" yields the payload {"style": "MyStyle"}. A null name is stored as a
        /// null value, not rejected. A fresh dictionary is built on every call, so events never
        /// share it.
        /// </summary>
        public static readonly Func<string, FeatureUsageEventType> ActiveFormattingStyleChanged =
            styleName => Create("formatting.activestyle.changed", new Dictionary<string, object>
            {
                {"style", styleName},
            });

        /// <summary>
        /// Start-up event; its content, like that of ServerConnectedVersion below, is whatever
        /// dictionary the caller assembles.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> PromptStarted =
            reportingPayload => Create("prompt.started", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> RankedSuggestionsEnabled =
            reportingPayload => Create("rankedsuggestions.enabled", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> RefactoringUnicodeStringUsed =
            reportingPayload => Create("refactoring.unicodestring.used", reportingPayload);

        /// <summary>
        /// The experimental-feature status events (this one and the two near the top) take the same
        /// dictionary shape and differ only in event name.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> RefreshIntellisenseStatus =
            reportingPayload => Create("experimentalfeatures.refreshmicrosoftintellisense.status", reportingPayload);

        /// <summary>
        /// The field name mentions a version, but no version key is added here; the caller must
        /// supply it in the dictionary.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> ServerConnectedVersion =
            reportingPayload => Create("server.connected", reportingPayload);

        /// <summary>
        /// The five snippet events share one shape and differ only in their name suffix; add a new
        /// snippet action the same way to keep the names consistent.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> SnippetCreated =
            reportingPayload => Create("snippet.created", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> SnippetDeleted =
            reportingPayload => Create("snippet.deleted", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> SnippetEdited =
            reportingPayload => Create("snippet.edited", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> SnippetSearched =
            reportingPayload => Create("snippet.searched", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> SnippetUsed =
            reportingPayload => Create("snippet.used", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> JoinStatementUsed =
            reportingPayload => Create("joinstatement.used", reportingPayload);

        /// <summary>
        /// This is the only delegate that bypasses Create and constructs
        /// NonSendingFeatureUsageEventType directly. It still passes the current s_HostEnvironment
        /// and the caller's dictionary unchanged. Routing it through Create would change the
        /// runtime type of the event it returns.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> TrialStatus =
            reportingPayload => new NonSendingFeatureUsageEventType(s_HostEnvironment, "trial.status", reportingPayload);

        /// <summary>
        /// Unlike the payload-free tab history events above, restore and star toggling take
        /// caller-supplied details.
        /// </summary>
        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType>
            TabHistoryClosedTabRestored =
                reportingPayload => Create("tabhistory.closedtabrestored", reportingPayload);

        public static readonly Func<IDictionary<string, object>, FeatureUsageEventType>
            TabHistoryStarredStateToggled =
                reportingPayload => Create("tabhistory.starredstate.toggled", reportingPayload);

        /// <summary>
        /// Builds a fresh one-entry dictionary with the page name under "currentPage". This key is
        /// written in camel case, while the options snapshots below use snake case. A null page
        /// name is stored as a null value.
        /// </summary>
        public static readonly Func<string, FeatureUsageEventType> OnboardingWindowClosed =
            pageName => Create("onboardingwindow.closed", new Dictionary<string, object>
            {
                {"currentPage", pageName}
            }
        );

        /// <summary>
        /// The argument's static type decides at compile time which Create overload is bound.
        /// AzureDataStudioInfoPayload must convert to IDictionary&lt;string, object&gt; or to
        /// IFeatureReportingPayload for this line to compile.
        /// </summary>
        public static readonly Func<AzureDataStudioInfoPayload, FeatureUsageEventType>
            AzureDataStudioInfo = info => Create("azuredatastudio.info", info);

        /// <summary>
        /// Boxes the two counts into a new dictionary. For example, (3, 42) gives
        /// {number_of_completions: 3, keystrokes_saved: 42}. The second value stays boxed as long
        /// even when it would fit an int.
        /// </summary>
        public static readonly Func<int, long, FeatureUsageEventType> CandidateCompleted =
            (numberOfCompletions, keyStrokesSaved) =>
                Create("candidate.completed", new Dictionary<string, object>
                {
                    {"number_of_completions", numberOfCompletions},
                    {"keystrokes_saved", keyStrokesSaved},
                });

        /// <summary>
        /// Snapshots the engine options into a fresh dictionary when invoked, so later option
        /// changes do not alter an event already made. A null options argument throws
        /// NullReferenceException at the first property read. UserDefinedAliases.ObjectNames and
        /// IgnoredPrefixes are reduced by LINQ Count(), which enumerates them; three ignored
        /// prefixes report 3 and their text is left out. A key that repeats in the collection
        /// initializer throws ArgumentException when the delegate runs, not at compile time.
        /// </summary>
        public static readonly Func<IEngineOptions, FeatureUsageEventType> EngineOptions =
            options =>
                Create("options.engine.state", new Dictionary<string, object>
                {
                    {"snippets_enabled", options.SnippetsEnabled},
                    {"autopopup_enabled", options.AutoPopupEnabled},
                    {"capitalise_generated_aliases", options.CapitaliseGeneratedAliases},
                    {"indent_all_insertions", options.IndentAllInsertions},
                    {"order_columns_alphabetically", options.OrderColumnsAlphabetically},
                    {"overtype_closing_chars", options.OvertypeClosingChars},
                    {"parser_uncached_lines", options.ParserUncachedLines},
                    {"qualify_column_names", options.QualifyColumnNames},
                    {"qualify_object_names", options.QualifyObjectNames},
                    {"ranked_suggestions_enabled", options.RankedSuggestionsEnabled},
                    {"refresh_intellisense_enabled", options.RefreshSsmsIntellisense},
                    {"show_system_objects", options.ShowSystemObjects},
                    {"user_defined_aliases", options.UserDefinedAliases.ObjectNames.Count()},
                    {"alias_table_view_names", options.AliasTableViewNames},
                    {"auto_insert_closing_parenthesis", options.AutoInsertClosingParenthesis},
                    {"auto_terminate_multiline_comments", options.AutoTerminateMultilineComments},
                    {"all_columns_display_enabled", options.EnableAllColumnsDisplay},
                    {"generate_full_insert_statement", options.GenerateFullInsertStatement},
                    {"include_column_name_hints", options.IncludeColumnNameHints},
                    {"insert_output_column_list", options.InsertOutputColumnList},
                    {"auto_refresh_enabled", options.IsAutoRefreshEnabled},
                    {"match_indentation_on_new_line", options.MatchIndentationOnNewline},
                    {"parser_look_ahead_distance", options.ParserLookAheadDistance},
                    {"add_default_values_for_insert", options.AddDefaultValuesForInsert},
                    {"add_default_values_for_parameters", options.AddDefaultValuesForParameters},
                    {"auto_generate_alter_proc_statement", options.AutoGenerateAlterProcStatement},
                    {"auto_insert_closing_double_quote", options.AutoInsertClosingDoubleQuote},
                    {"auto_insert_closing_single_quote", options.AutoInsertClosingSingleQuote},
                    {"auto_insert_closing_square_brace", options.AutoInsertClosingSquareBrace},
                    {"declare_variables_for_output_parameters", options.DeclareVariablesForOutputParameters},
                    {"enclose_identifiers_in_square_brackets", options.EncloseIdentifiersInSquareBrackets},
                    {"flip_columns_on_join_condition", options.FlipColumnsOnJoinCondition},
                    {"include_as_in_alias_definition", options.IncludeAsInAliasDefinition},
                    {"include_values_clause_for_insert", options.IncludeValuesClauseForInsert},
                    {"insert_parentheses_for_function_invocation", options.InsertParenthesesForFunctionInvocation},
                    {"insert_type_hints_for_parameters", options.InsertTypeHintsForParameters},
                    {"qualify_column_names_with_aliases", options.QualifyColumnNamesWithAliases},
                    {"test_generate_full_update_statement", options.TestGenerateFullUpdateStatement},
                    {"always_include_name_matched_joins", options.AlwaysIncludeNameMatchedJoinConditions},
                    {"always_include_type_matched_joins", options.AlwaysIncludeTypeMatchedJoinConditions},
                    {"include_partial_foreign_key_joins", options.IncludePartialFKJoinConditions},
                    {"include_type_hints_for_inserted_values", options.IncludeTypeHintsForInsertedValues},
                    {"test_add_default_values_for_update", options.TestAddDefaultValuesForUpdate},
                    {"test_include_type_hints_for_updated_values", options.TestIncludeTypeHintsForUpdatedValues},
                    {
                        "insert_invocation_signature_for_functions_and_procs",
                        options.InsertInvocationSignatureForFunctionsAndSPs
                    },
                    {"max_file_size_to_cache", options.MaxFileSizeToCacheInKB},
                    {
                        "auto_insert_parentheses_for_built_in_functions_and_types",
                        options.AutoInsertParenthesesForBuiltInFunctionsAndTypes
                    },
                    {"attempt_decryption", options.AttemptDecryption},
                    {"synonyms_enabled", options.SynonymsEnabled},
                    {"decryption_enabled", options.DecryptionEnabled},
                    {"suggestions_enabled", options.PromptSuggestionsEnabled},
                    {"ignored_prefixes", options.IgnoredPrefixes.Count()},
                    {"cache_linked_servers", options.CacheLinkedServers},
                    {"connection_timeout", options.ConnectionTimeout},
                    {"command_timeout", options.CommandTimeout},
                });

        /// <summary>
        /// Follows the EngineOptions pattern for UI options: one fresh dictionary per call, with
        /// string keys fixed here. The keys do not follow the property names; EnableObjectDefns
        /// reports as enable_object_definitions. Renaming a property leaves the reported key
        /// unchanged, while editing a key changes the report. Sizes, delays and flags are boxed as
        /// the interface returns them, with no conversion.
        /// </summary>
        public static readonly Func<IUIOptions, FeatureUsageEventType> UIOptions =
            options =>
                Create("options.ui.state", new Dictionary<string, object>
                {
                    {"layout_enabled", options.EnableLayout},
                    {"highlight_changes", options.HighlightChanges},
                    {"always_recreate_commands", options.AlwaysRecreateCommands},
                    {"candidate_list_height", options.CandidateListHeight},
                    {"candidate_list_width", options.CandidateListWidth},
                    {"code_analysis_enabled", options.CodeAnalysisEnabled},
                    {"current_style_modified", options.CurrentStyleModified},
                    {"disable_tab_coloring", options.DisableTabColoring},
                    {"enable_object_definitions", options.EnableObjectDefns},
                    {"enable_parameter_hints", options.EnableParamHints},
                    {"mark_syntax_errors", options.MarkSyntaxErrors},
                    {"schema_panel_height", options.SchemaPanelHeight},
                    {"schema_panel_width", options.SchemaPanelWidth},
                    {"show_execution_warnings", options.ShowExecutionWarnings},
                    {"show_schema_panel", options.ShowSchemaPanel},
                    {"show_schema_prefixes", options.ShowSchemaPrefixes},
                    {"transparent_popups_enabled", options.TransparentPopupsEnabled},
                    {"use_camel_humps", options.UseCamelHumps},
                    {"candidate_list_column_divider", options.CandidateListColumnDivider},
                    {"candidate_list_complete_comma", options.CandidateListCompleteComma},
                    {"candidate_list_complete_dot", options.CandidateListCompleteDot},
                    {"candidate_list_complete_enter", options.CandidateListCompleteEnter},
                    {"candidate_list_complete_parentheses", options.CandidateListCompleteParentheses},
                    {"candidate_list_complete_semicolon", options.CandidateListCompleteSemicolon},
                    {"candidate_list_complete_space", options.CandidateListCompleteSpace},
                    {"candidate_list_complete_tab", options.CandidateListCompleteTab},
                    {"candidate_list_complete_square_brackets", options.CandidateListCompleteSquareBrackets},
                    {"highlight_matching_objects_enabled", options.EnableHighlightMatchingObjects},
                    {"surround_with_popup_enabled", options.EnableSurroundWithPopup},
                    {"schema_panel_delay", options.SchemaPanelDelayMilliseconds},
                    {"schema_panel_show_table", options.SchemaPanelShowTable},
                    {"show_column_picker_tip", options.ShowColumnPickerTip},
                    {"suggestions_popup_delay", options.SuggestionsPopupDelayMilliseconds},
                    {"candidate_list_display_type_info", options.CandidateListDisplayTypeInfo},
                    {"candidate_list_order_columns_alphabetically", options.CandidateListOrderColumnsAlphabetically},
                    {"ctrl_left_ctrl_right_enabled", options.EnableCtrlLeftCtrlRight},
                    {"shift_left_shift_right_enabled", options.EnableShiftlLeftShiftRight},
                    {"show_snippet_template_parameter_dialog", options.ShowSnippetTemplateParameterDialog},
                    {"candidate_list_save_size_between_sessions", options.CandidateListSaveSizeBetweenSessions},
                    {"show_execution_warnings_for_drop_statements", options.ShowExecutionWarningsForDropStatements},
                    {"show_execution_warnings_for_inner_joins", options.ShowExecutionWarningsForInnerJoins},
                    {"show_execution_warnings_for_truncate_statements", options.ShowExecutionWarningsForTruncateStatements},
                    {"show_execution_warnings_for_procs_and_triggers", options.ShowExecutionWarningsForProcsAndTriggers},
                    {"show_switch_to_column_picker", options.ShowSwitchToColumnPickerTip},
                    {"show_dont_display_object_definition_box_tip", options.ShowDontDisplayObjectDescriptionBoxTip},
                });

        /// <summary>
        /// Reads ITabMagicOptions but reports under tab history names; ShownZalriLioToolbar becomes
        /// shown_in_zalrilio_toolbar. DatabaseFilePath is stored as its raw value, so the payload
        /// carries the configured path itself rather than a flag or count.
        /// </summary>
        public static readonly Func<ITabMagicOptions, FeatureUsageEventType> TabHistoryOptions =
            options =>
                Create("options.tabhistory.state", new Dictionary<string, object>
                {
                    {"enabled", options.Enabled},
                    {"reconnect_tabs", options.ReconnectTabs},
                    {"database_file_path", options.DatabaseFilePath},
                    {"maximum_query_size", options.MaximumQuerySize},
                    {"open_tabs_on_startup", options.OpenTabsOnStartup},
                    {"shown_in_zalrilio_toolbar", options.ShownZalriLioToolbar},
                    {"max_tabs_to_restore", options.MaximumNumberOfTabsToRestore},
                    {
                        "maximum_number_of_connections_to_restore_per_tab",
                        options.MaximumNumberOfConnectionsToRestorePerTab
                    },
                });

        /// <summary>
        /// Behaviour settings such as TabIndentingBehaviour and ColumnAliasBehaviour are boxed with
        /// whatever type the interface declares and are not converted to strings here. Keys are
        /// used exactly as written, including the capital letter in the normalise key, and a
        /// default Dictionary compares them case-sensitively.
        /// </summary>
        public static readonly Func<ILayoutOptions, FeatureUsageEventType> LayoutOptions =
            options =>
                Create("options.layout.state", new Dictionary<string, object>
                {
                    {"tab_indenting_behaviour", options.TabIndentingBehaviour},
                    {"tab_size", options.TabSize},
                    {"format_action_layout", options.FormatActionLayout},
                    {"format_action_apply_casing", options.FormatActionApplyCasing},
                    {"format_action_insert_semicolons", options.FormatActionInsertSemicolons},
                    {"format_action_expand_wildcards", options.FormatActionExpandWildCards},
                    {"format_action_qualify_object_names", options.FormatActionQualifyObjectNames},
                    {"format_action_remove_square_brackets", options.FormatActionRemoveSquareBrackets},
                    {"format_action_add_remove_as_from_table_alias", options.FormatActionAddRemoveAsFromTableAlias},
                    {"format_action_n_unicode_strings", options.FormatActionNUnicodeStrings},
                    {"format_action_Normalise_column_alias", options.FormatActionNormaliseColumnAlias},
                    {"format_action_column_alias_behaviour", options.ColumnAliasBehaviour},
                });
            /// <summary>
            /// Unlike the other options delegates, this one receives a ready-built dictionary and
            /// passes it through untouched, so the caller chooses every key. The parameter is named
            /// options but is a plain dictionary.
            /// </summary>
            public static readonly Func<IDictionary<string, object>, FeatureUsageEventType> StyleOptions =
            options =>
                Create("options.style.state", options);
        
        /// <summary>
        /// Delegates taking IFeatureReportingPayload bind to the second Create overload, which
        /// calls ToDictionary when the event is created. A null payload yields a null dictionary
        /// through ?. rather than throwing.
        /// </summary>
        public static readonly Func<IFeatureReportingPayload, FeatureUsageEventType>
            CodeAnalysisListOfIssuesGrouping = reportingPayload =>
                Create("codeanalysis.listofissues.grouping", reportingPayload);

        public static readonly Func<IFeatureReportingPayload, FeatureUsageEventType>
            CodeAnalysisListOfIssuesSorting = reportingPayload =>
                Create("codeanalysis.listofissues.sorting", reportingPayload);

        /// <summary>
        /// Save and save-as are separate event names with the same payload shape; which
        /// shared-settings file was written is known only if the payload's ToDictionary includes
        /// it.
        /// </summary>
        public static readonly Func<IFeatureReportingPayload, FeatureUsageEventType>
            CodeAnalysisSharedSettingsSave = reportingPayload =>
                Create("codeanalysis.sharedsettings.save", reportingPayload);

        public static readonly Func<IFeatureReportingPayload, FeatureUsageEventType>
            CodeAnalysisSharedSettingsSaveAs = reportingPayload =>
                Create("codeanalysis.sharedsettings.saveas", reportingPayload);

        /// <summary>
        /// Environment details come from the payload object; this delegate adds no keys, and the
        /// host environment travels separately as the event's first constructor argument.
        /// </summary>
        public static readonly Func<IFeatureReportingPayload, FeatureUsageEventType> EnvironmentInfo =
            reportingPayload => Create("environment.info", reportingPayload);

        public static readonly Func<IFeatureReportingPayload, FeatureUsageEventType> SuggestionsEnabled =
            reportingPayload => Create("suggestions.enabled", reportingPayload);

        /// <summary>
        /// The construction path for all delegates except TrialStatus. It reads s_HostEnvironment
        /// at call time and passes the dictionary reference as given. The null default lets the
        /// parameterless delegates omit the payload argument.
        /// </summary>
        private static FeatureUsageEventType Create(string eventType,
            IDictionary<string, object> payload = null)
        {
            return new FeatureUsageEventType(s_HostEnvironment, eventType, payload);
        }

        /// <summary>
        /// Overload for structured payloads. ToDictionary runs once per event creation, so the
        /// event gets whatever that call returns at that moment. A plain dictionary argument binds
        /// to the other overload instead.
        /// </summary>
        private static FeatureUsageEventType Create(string eventType, IFeatureReportingPayload payload)
        {
            return new FeatureUsageEventType(s_HostEnvironment, eventType, payload?.ToDictionary());
        }

        /// <summary>
        /// Shared by every delegate and read on each invocation. It is declared after the delegate
        /// fields, which is harmless: the static initializers only assign lambdas, and none of them
        /// calls Create during type initialization. Unknown also serves as the not-yet-set marker
        /// that SetHostEnvironment tests.
        /// </summary>
        private static HostEnvironment s_HostEnvironment = HostEnvironment.Unknown;
    }
}
