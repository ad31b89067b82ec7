// Stand-in for the maker's usage client library (ZalriLio.Usage.Client), which no registry serves.
using System;
using System.IO;

namespace ZalriLio.Usage.Client
{
    /// <summary>
    /// A random id made on first use and kept in a file, so it stays the same for this user.
    /// </summary>
    internal sealed class UserIdProvider : IUserIdProvider
    {
        private readonly string _filePath;
        private readonly Lazy<string> _userId;

        public UserIdProvider(string filePath)
        {
            _filePath = filePath;
            _userId = new Lazy<string>(LoadOrCreate);
        }

        public string NonIdentifyingUserId => _userId.Value;

        private string LoadOrCreate()
        {
            if (File.Exists(_filePath))
                return File.ReadAllText(_filePath).Trim();

            var userId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, userId);
            return userId;
        }
    }
}
