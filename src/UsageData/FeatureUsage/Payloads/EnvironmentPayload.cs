/*
 * Provides a dictionary describing the host environment for feature usage reports. The two factory
 * methods store a delegate, and ToDictionary runs that delegate each time it is called. ForSsms
 * reads the current process's main module version details, while ForAds returns fixed values
 * captured at construction. If reading the process fails, the dictionary contains only the success
 * flag, set to false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage.Payloads;

/// <summary>
/// Records the environment the application is being used within.
/// </summary>
public sealed class EnvironmentPayload : IFeatureReportingPayload
{
    /// <summary>
    /// The delegate is stored rather than its result, so the data is computed fresh on every
    /// ToDictionary call.
    /// </summary>
    private readonly Func<IDictionary<string, object>> _payloadCreation;

    private EnvironmentPayload(Func<IDictionary<string, object>> payloadCreation) => this._payloadCreation = payloadCreation;

    /// <summary>
    /// Passes the method group, so the process is not inspected until ToDictionary runs.
    /// </summary>
    public static EnvironmentPayload ForSsms()
        => new(GetCurrentProcessData);

    /// <summary>
    /// Both version strings are captured by the lambda and returned unchanged on every call.
    /// </summary>
    public static EnvironmentPayload ForAds(string adsVersion, string extensionVersion)
        => new(() => new Dictionary<string, object>
                     {
                         {
                             "details_obtained_successfully", true
                         },
                         {
                             "environment_name", "ADS"
                         },
                         {
                             "engine_version", adsVersion
                         },
                         {
                             "extension_version", extensionVersion
                         }
                     });

    public IDictionary<string, object> ToDictionary() => _payloadCreation.Invoke();

    private static IDictionary<string, object> GetCurrentProcessData()
    {
        // Lowercases the module's internal name, mapping "devenv.exe" to a fixed name and passing
        // any other value through.
        string GetEnvironmentName(FileVersionInfo fileVersionInfo)
        {
            var environmentName = fileVersionInfo.InternalName.ToLower();

            return environmentName switch
                   {
                       "devenv.exe" => "visual studio",
                       _ => environmentName
                   };
        }

        // Any failure, including one inside GetEnvironmentName, falls through to the reduced
        // dictionary below.
        try
        {
            var fileVersionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            return new Dictionary<string, object>
                   {
                       {
                           "details_obtained_successfully", true
                       },
                       {
                           "environment_name", GetEnvironmentName(fileVersionInfo)
                       },
                       {
                           "original_file_name", fileVersionInfo.OriginalFilename
                       },
                       {
                           "file_version", fileVersionInfo.FileVersion
                       },
                       {
                           "product", fileVersionInfo.ProductName
                       },
                       {
                           "product_version", fileVersionInfo.ProductVersion
                       }
                   };
        }
        catch
        {
            // Consumers can check details_obtained_successfully to tell this reduced result apart
            // from a full one.
            return new Dictionary<string, object>
                   {
                       {
                           "details_obtained_successfully", false
                       }
                   };
        }
    }
}
