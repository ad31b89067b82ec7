// Stand-in for the maker's usage client library (ZalriLio.Usage.Client), which no registry serves.
// Settings: ZALRILIO_USAGE_FILE names the file that sessions write, ZALRILIO_USAGE_CONSENT=1 (or
// true) is the user's consent to product usage reports, off when unset.
using System;
using System.IO;

namespace ZalriLio.Usage.Client
{
    public sealed class UsageSessionFactory
    {
        public const string UsageFileEnvironmentVariable = "ZALRILIO_USAGE_FILE";
        public const string ConsentEnvironmentVariable = "ZALRILIO_USAGE_CONSENT";

        private readonly string _productName;
        private readonly Version _productVersion;
        private readonly DefaultUsageLogger _logger;

        public UsageSessionFactory(string productName, Version productVersion, DefaultUsageLogger logger)
        {
            _productName = productName;
            _productVersion = productVersion;
            _logger = logger;
            UserIdProvider = new UserIdProvider(Path.Combine(UsageFolder, "UserId"));
        }

        /// <summary>
        /// The longest that disposing a session waits for its events to be written.
        /// </summary>
        public TimeSpan DisposalTimeOut { get; set; } = TimeSpan.FromSeconds(10);

        public IUserIdProvider UserIdProvider { get; }

        public bool IsProductUsageEnabled
        {
            get
            {
                var consent = Environment.GetEnvironmentVariable(ConsentEnvironmentVariable);
                return consent == "1" || string.Equals(consent, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public IDisposableUsageSession StartUsageSession()
        {
            var filePath = Environment.GetEnvironmentVariable(UsageFileEnvironmentVariable)
                           ?? Path.Combine(UsageFolder, _productName + ".usage.jsonl");
            _logger.Log($"Usage session of {_productName} {_productVersion} started, writing to {filePath}");
            return new UsageSession(filePath, UserIdProvider, DisposalTimeOut, _logger);
        }

        private static string UsageFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalriLio", "Usage");
    }
}
