namespace ZalriLio.SqlPrompt.Core.IO.ApplicationData
{
    /// <summary>
    /// The folder that holds the product's data files for this user.
    /// </summary>
    public interface IApplicationDataPath
    {
        string Path { get; }
    }
}
