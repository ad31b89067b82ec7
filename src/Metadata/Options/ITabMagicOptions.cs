namespace ZalriLio.SqlPrompt.Metadata.Options
{
    /// <summary>
    /// The tab history options that the options.tabhistory.state event reports; the add-in hands them in.
    /// </summary>
    public interface ITabMagicOptions
    {
        bool Enabled { get; }
        bool ReconnectTabs { get; }
        string DatabaseFilePath { get; }
        int MaximumQuerySize { get; }
        bool OpenTabsOnStartup { get; }
        bool ShownZalriLioToolbar { get; }
        int MaximumNumberOfTabsToRestore { get; }
        int MaximumNumberOfConnectionsToRestorePerTab { get; }
    }
}
