/*
 * A read-only view of the engine settings that the add-in's own object answers: 48 on/off flags,
 * five ints, one alias object and one list of prefixes, all get-only, so nothing reading them
 * through this interface can change them.
 */
using System.Collections.Generic;

namespace ZalriLio.SqlPrompt.Metadata.Options
{
    /// <summary>
    /// The engine options that the options.engine.state event reports; the add-in hands them in.
    /// </summary>
    public interface IEngineOptions
    {
        bool SnippetsEnabled { get; }
        bool AutoPopupEnabled { get; }
        bool CapitaliseGeneratedAliases { get; }
        bool IndentAllInsertions { get; }
        bool OrderColumnsAlphabetically { get; }
        bool OvertypeClosingChars { get; }
        /// <summary>
        /// The first of the five int members, with ParserLookAheadDistance, MaxFileSizeToCacheInKB
        /// and the two timeouts; none of them states a unit or range in its type.
        /// </summary>
        int ParserUncachedLines { get; }
        bool QualifyColumnNames { get; }
        bool QualifyObjectNames { get; }
        bool RankedSuggestionsEnabled { get; }
        bool RefreshSsmsIntellisense { get; }
        bool ShowSystemObjects { get; }
        /// <summary>
        /// The only member that is itself an interface; the aliases are read through its
        /// ObjectNames sequence.
        /// </summary>
        IUserDefinedAliases UserDefinedAliases { get; }
        bool AliasTableViewNames { get; }
        bool AutoInsertClosingParenthesis { get; }
        bool AutoTerminateMultilineComments { get; }
        bool EnableAllColumnsDisplay { get; }
        bool GenerateFullInsertStatement { get; }
        bool IncludeColumnNameHints { get; }
        bool InsertOutputColumnList { get; }
        bool IsAutoRefreshEnabled { get; }
        bool MatchIndentationOnNewline { get; }
        int ParserLookAheadDistance { get; }
        bool AddDefaultValuesForInsert { get; }
        bool AddDefaultValuesForParameters { get; }
        bool AutoGenerateAlterProcStatement { get; }
        bool AutoInsertClosingDoubleQuote { get; }
        bool AutoInsertClosingSingleQuote { get; }
        bool AutoInsertClosingSquareBrace { get; }
        bool DeclareVariablesForOutputParameters { get; }
        bool EncloseIdentifiersInSquareBrackets { get; }
        bool FlipColumnsOnJoinCondition { get; }
        bool IncludeAsInAliasDefinition { get; }
        bool IncludeValuesClauseForInsert { get; }
        bool InsertParenthesesForFunctionInvocation { get; }
        bool InsertTypeHintsForParameters { get; }
        bool QualifyColumnNamesWithAliases { get; }
        /// <summary>
        /// The members named with a Test prefix are plain flags like the rest; nothing in this
        /// interface treats them differently.
        /// </summary>
        bool TestGenerateFullUpdateStatement { get; }
        bool AlwaysIncludeNameMatchedJoinConditions { get; }
        bool AlwaysIncludeTypeMatchedJoinConditions { get; }
        bool IncludePartialFKJoinConditions { get; }
        bool IncludeTypeHintsForInsertedValues { get; }
        bool TestAddDefaultValuesForUpdate { get; }
        bool TestIncludeTypeHintsForUpdatedValues { get; }
        bool InsertInvocationSignatureForFunctionsAndSPs { get; }
        int MaxFileSizeToCacheInKB { get; }
        bool AutoInsertParenthesesForBuiltInFunctionsAndTypes { get; }
        bool AttemptDecryption { get; }
        bool SynonymsEnabled { get; }
        bool DecryptionEnabled { get; }
        bool PromptSuggestionsEnabled { get; }
        /// <summary>
        /// A sequence of strings rather than a flag, so it may be empty.
        /// </summary>
        IEnumerable<string> IgnoredPrefixes { get; }
        bool CacheLinkedServers { get; }
        /// <summary>
        /// Like the other ints here, a timeout carries no unit in its type, so check the
        /// implementer before relying on seconds or milliseconds.
        /// </summary>
        int ConnectionTimeout { get; }
        int CommandTimeout { get; }
    }
}
