/*
 * Builds one descriptive operating system caption, created lazily once and shared through
 * Instance. Initialize queries the WMI Win32_OperatingSystem class and reads the caption, version,
 * architecture and service pack from its properties. Each value that WMI fails to provide falls
 * back to Environment data. The parts are then appended to the caption, for example "<caption>
 * 64-bit Service Pack 1 (6.1.7601.0)". If WMI gives no caption at all,
 * Environment.OSVersion.VersionString is used alone.
 */
using System;
using System.Management;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun
{
    internal sealed class OSInfo
    {
        /// <summary>
        /// Reading Instance triggers construction on first use; later reads return the same object.
        /// </summary>
        public static OSInfo Instance => s_Lazy.Value;

        /// <summary>
        /// Set only during Initialize, so it does not change after construction.
        /// </summary>
        public string Caption { get; private set; }

        private OSInfo()
        {
            Initialize();
        }

        /// <summary>
        /// Null or zero locals mean "not found by WMI" and drive the legacy fallbacks further down.
        /// </summary>
        private void Initialize()
        {
            // Variables.
            int architecture = 0;
            string architectureStr = null;
            Version version = null;

            Version servicePackVersion = null;
            string servicePackVersionStr = null;

            // Get using WMI (for Vista, 2008 and higher).
            using var searcher = new ManagementObjectSearcher("SELECT * FROM  Win32_OperatingSystem");
            // Any failure in the query or enumeration abandons WMI entirely; whatever was gathered
            // up to then is kept.
            try
            {
                using var operatingSystems = searcher.Get();
                // If several objects are returned, later ones overwrite values from earlier ones.
                foreach (ManagementBaseObject os in operatingSystems)
                {
                    // Variables.
                    int servicePackMajorVersion = -1;
                    // The -1 sentinels mark service pack parts that were not reported; a null
                    // property value becomes 0 instead.
                    int servicePackMinorVersion = -1;

                    // Enumerate.
                    foreach (PropertyData propertyData in os.Properties)
                    {
                        // A bad property, such as an unparsable version, is skipped so the
                        // remaining properties are still read.
                        try
                        {
                            switch (propertyData.Name)
                            {
                                case "ServicePackMajorVersion":
                                    servicePackMajorVersion = GetPropertyAsInt(propertyData.Value);
                                    break;
                                case "ServicePackMinorVersion":
                                    servicePackMinorVersion = GetPropertyAsInt(propertyData.Value);
                                    break;
                                case "Version":
                                    version = GetVersion(propertyData.Value);
                                    break;
                                case "OSArchitecture":
                                    // The string is kept as-is, but the numeric architecture is
                                    // set only if it contains "64" or "32". If it contains
                                    // neither, the string is later replaced by the legacy value.
                                    architectureStr = GetPropertyAsString(propertyData.Value);
                                    // Try to guess the architecture.
                                    if (architectureStr.Contains("64"))
                                    {
                                        architecture = 64;
                                    }
                                    else if (architectureStr.Contains("32"))
                                    {
                                        architecture = 32;
                                    }
                                    break;
                                case "Caption":
                                    Caption = GetPropertyAsString(propertyData.Value).Trim();
                                    break;
                            }
                        }
                        catch
                        {
                            // One propery failed.
                        }
                    }

                    // Only use Service Pack if it exists.
                    if (servicePackMajorVersion > 0)
                    {
                        // A service pack is recorded only when its major number is above 0. For
                        // example, major 2 with minor 1 gives "Service Pack 2.1", while major 1
                        // with minor 0 gives "Service Pack 1".
                        servicePackVersion = new Version(servicePackMajorVersion, servicePackMinorVersion);
                        servicePackVersionStr = "Service Pack " + servicePackMajorVersion + (servicePackMinorVersion > 0 ? "." + servicePackMinorVersion : string.Empty);
                    }
                }
            }
            catch
            {
                // WMI failed, will use legacy methods.
            }

            // Version.
            if (version == null)
            {
                version = GetVersionLegacy();
            }

            // Service pack.
            if (servicePackVersion == null)
            {
                // Runs whenever WMI reported no positive service pack; the legacy result may be
                // null.
                servicePackVersionStr = GetServicePackLegacy();
            }

            // Architecture.
            if (architecture == 0)
            {
                // Architecture 0 means WMI gave no usable string, so the environment variable
                // replaces it.
                architectureStr = GetArchitectureLegacy();
            }

            // An empty caption bypasses all suffixes, so architecture, service pack and version
            // are only appended to a WMI caption.
            if (string.IsNullOrEmpty(Caption))
            {
                Caption = Environment.OSVersion.VersionString;
            }
            else
            {
                // If there is an architecture then add it.
                if (!string.IsNullOrEmpty(architectureStr))
                {
                    Caption += " " + architectureStr;
                }
                // If there is a service pack then add it.
                if (!string.IsNullOrEmpty(servicePackVersionStr))
                {
                    Caption += " " + servicePackVersionStr;
                }
                // If there is a version then add it.
                if (version != null)
                {
                    Caption += string.Format(" ({0})", version);
                }
            }
        }

        /// <summary>
        /// Accepts any number of dot-separated parts. The first four become major, minor, build and
        /// revision, any extra parts are ignored and missing parts default to 0. For example,
        /// "10.0.19045" gives 10.0.19045.0. A non-numeric part throws, which the caller's
        /// per-property catch absorbs.
        /// </summary>
        private static Version GetVersion(object version)
        {
            if(version == null)
            {
                return null;
            }

            // Get the version info from the string.
            var versionString = GetPropertyAsString(version);
            // We need to support more "versions" than allowd by the Version class.
            var versionStrings = versionString.Split('.');
            int major = 0, minor = 0, build = 0, revision = 0;
            for (var versionNumberIndex = 0; versionNumberIndex < versionStrings.Length; versionNumberIndex++)
            {
                var v = Convert.ToInt32(versionStrings[versionNumberIndex]);
                switch (versionNumberIndex)
                {
                    case 0:
                        major = v;
                        break;
                    case 1:
                        minor = v;
                        break;
                    case 2:
                        build = v;
                        break;
                    case 3:
                        revision = v;
                        break;
                }
            }

            return new Version(major, minor, build, revision);
        }

        private static string GetArchitectureLegacy()
        {
            // This can return null if the variable is unset, in which case nothing is appended.
            return Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
        }

        private static string GetServicePackLegacy()
        {
            // Whitespace-only values are treated as having no service pack.
            string environmentServicePackVersion = Environment.OSVersion.ServicePack.Trim();
            if (!string.IsNullOrEmpty(environmentServicePackVersion))
            {
                return environmentServicePackVersion;
            }

            return null;
        }

        private static Version GetVersionLegacy()
        {
            return Environment.OSVersion.Version;
        }

        private static int GetPropertyAsInt(object propertyValue)
        {
            // A null value maps to 0, which the service pack check treats as having no service
            // pack.
            return propertyValue == null ? 0 : Convert.ToInt32(propertyValue);
        }

        private static string GetPropertyAsString(object propertyValue)
        {
            return propertyValue == null ? string.Empty : propertyValue.ToString();
        }
        public override string ToString()
        {
            return Caption;
        }

        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first reads still construct the object
        /// only once.
        /// </summary>
        private static readonly Lazy<OSInfo> s_Lazy = new Lazy<OSInfo>(() => new OSInfo());
    }
}
