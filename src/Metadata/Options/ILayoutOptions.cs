namespace ZalriLio.SqlPrompt.Metadata.Options
{
    /// <summary>
    /// The layout options that the options.layout.state event reports; the add-in hands them in.
    /// </summary>
    public interface ILayoutOptions
    {
        string TabIndentingBehaviour { get; }
        int TabSize { get; }
        bool FormatActionLayout { get; }
        bool FormatActionApplyCasing { get; }
        bool FormatActionInsertSemicolons { get; }
        bool FormatActionExpandWildCards { get; }
        bool FormatActionQualifyObjectNames { get; }
        bool FormatActionRemoveSquareBrackets { get; }
        bool FormatActionAddRemoveAsFromTableAlias { get; }
        bool FormatActionNUnicodeStrings { get; }
        bool FormatActionNormaliseColumnAlias { get; }
        string ColumnAliasBehaviour { get; }
    }
}
