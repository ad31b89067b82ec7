namespace ZalriLio.SqlPrompt.Core.Scripts
{
    /// <summary>
    /// The script open in the editor; the add-in hands one in.
    /// </summary>
    public interface IScriptProvider
    {
        int EndIndex { get; }
        string GetAllText();
    }
}
