/*
 * Represents whether Azure Data Studio is installed, and which version, as a feature-usage
 * payload. The constructor is private, so the two factory methods are the only way to build one,
 * and ToDictionary turns the pair into "installed" and "version" entries.
 */
using System.Collections.Generic;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage
{
    public class AzureDataStudioInfoPayload : IFeatureReportingPayload
    {
        private readonly bool _installed;
        private readonly string _version;

        private AzureDataStudioInfoPayload(bool installed, string version = "")
        {
            _installed = installed;
            _version = version;
        }

        public static AzureDataStudioInfoPayload Installed(string version)
        {
            return new AzureDataStudioInfoPayload(true, version);
        }

        /// <summary>
        /// The version stays the empty string here, so the dictionary still has a "version" key.
        /// </summary>
        public static AzureDataStudioInfoPayload NotInstalled()
        {
            return new AzureDataStudioInfoPayload(false);
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>
            {
                {"installed", _installed},
                {"version", _version}
            };
        }
    }
}
