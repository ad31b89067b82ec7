namespace ZalriLio.SqlPrompt.Core.IO.ApplicationData
{
    /// <summary>
    /// One named file in the application data folder.
    /// </summary>
    public abstract class ApplicationDataFilePath
    {
        protected ApplicationDataFilePath(IApplicationDataPath applicationDataPath, string fileName)
        {
            Path = System.IO.Path.Combine(applicationDataPath.Path, fileName);
        }

        public string Path { get; }
    }
}
