using System;

namespace ZalriLio.SqlPrompt.Core.Utils
{
    /// <summary>
    /// The product's name and version, taken from this assembly's version.
    /// </summary>
    public static class ProductInfo
    {
        private const string ProductName = "SQL Prompt";

        public static Version ProductVersion { get; } = typeof(ProductInfo).Assembly.GetName().Version;

        public static string ProductVersionString => ProductVersion.ToString();

        /// <summary>
        /// For example "SQL Prompt 1": each major version keeps its own folder of user data.
        /// </summary>
        public static string ProductNameAndMajorVersion => $"{ProductName} {ProductVersion.Major}";
    }
}
