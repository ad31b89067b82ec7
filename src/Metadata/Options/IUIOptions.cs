/*
 * A read-only view of the editor's UI settings that the add-in's own object answers: 39 on/off
 * flags and six ints, all get-only.
 */
namespace ZalriLio.SqlPrompt.Metadata.Options
{
    /// <summary>
    /// The UI options that the options.ui.state event reports; the add-in hands them in.
    /// </summary>
    public interface IUIOptions
    {
        bool EnableLayout { get; }
        bool HighlightChanges { get; }
        bool AlwaysRecreateCommands { get; }
        /// <summary>
        /// The ints here carry no unit or range in their type; only the two delay members name
        /// milliseconds.
        /// </summary>
        int CandidateListHeight { get; }
        int CandidateListWidth { get; }
        bool CodeAnalysisEnabled { get; }
        bool CurrentStyleModified { get; }
        bool DisableTabColoring { get; }
        bool EnableObjectDefns { get; }
        bool EnableParamHints { get; }
        bool MarkSyntaxErrors { get; }
        int SchemaPanelHeight { get; }
        int SchemaPanelWidth { get; }
        bool ShowExecutionWarnings { get; }
        bool ShowSchemaPanel { get; }
        bool ShowSchemaPrefixes { get; }
        bool TransparentPopupsEnabled { get; }
        bool UseCamelHumps { get; }
        /// <summary>
        /// CandidateListColumnDivider is its own flag, and each CandidateListComplete member after
        /// it is an independent flag, so any mix of them can be on at once.
        /// </summary>
        bool CandidateListColumnDivider { get; }
        bool CandidateListCompleteComma { get; }
        bool CandidateListCompleteDot { get; }
        bool CandidateListCompleteEnter { get; }
        bool CandidateListCompleteParentheses { get; }
        bool CandidateListCompleteSemicolon { get; }
        bool CandidateListCompleteSpace { get; }
        bool CandidateListCompleteTab { get; }
        bool CandidateListCompleteSquareBrackets { get; }
        bool EnableHighlightMatchingObjects { get; }
        bool EnableSurroundWithPopup { get; }
        int SchemaPanelDelayMilliseconds { get; }
        bool SchemaPanelShowTable { get; }
        bool ShowColumnPickerTip { get; }
        int SuggestionsPopupDelayMilliseconds { get; }
        bool CandidateListDisplayTypeInfo { get; }
        bool CandidateListOrderColumnsAlphabetically { get; }
        bool EnableCtrlLeftCtrlRight { get; }
        bool EnableShiftlLeftShiftRight { get; }
        bool ShowSnippetTemplateParameterDialog { get; }
        bool CandidateListSaveSizeBetweenSessions { get; }
        /// <summary>
        /// These four ShowExecutionWarningsFor flags are read on their own; nothing in this
        /// interface ties them to ShowExecutionWarnings.
        /// </summary>
        bool ShowExecutionWarningsForDropStatements { get; }
        bool ShowExecutionWarningsForInnerJoins { get; }
        bool ShowExecutionWarningsForTruncateStatements { get; }
        bool ShowExecutionWarningsForProcsAndTriggers { get; }
        bool ShowSwitchToColumnPickerTip { get; }
        bool ShowDontDisplayObjectDescriptionBoxTip { get; }
    }
}
