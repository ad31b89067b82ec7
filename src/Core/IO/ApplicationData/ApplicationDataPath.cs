using System;
using System.IO;
using ZalriLio.SqlPrompt.Core.Utils;

namespace ZalriLio.SqlPrompt.Core.IO.ApplicationData
{
    /// <summary>
    /// The product's folder under the user's local application data,
    /// ZalriLio/&lt;product and major version&gt;, made when missing.
    /// </summary>
    public sealed class ApplicationDataPath : IApplicationDataPath
    {
        public ApplicationDataPath()
        {
            Path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ZalriLio",
                ProductInfo.ProductNameAndMajorVersion);
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }
    }
}
