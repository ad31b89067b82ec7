/*
 * Builds a string dictionary of diagnostic fields that is attached to error reports. Each field is
 * computed through SafeAddCustomDataField, so a field that throws is recorded as a "Missing Field"
 * entry instead of stopping the rest. Fields cover the runtime, command line, region, recent log
 * lines, loaded assemblies, process uptime, the OS caption and the size of the current script. Two
 * extra user identity fields are added only when a UserUtils check passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SqlPrompt.Core.IO;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Core.Scripts;
using ZalriLio.SqlPrompt.Core.Utils;

using static System.Environment;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun
{
    internal static class RaygunExceptionCustomDataProvider
    {
        /// <summary>
        /// Placeholder used when no script provider is given or the script text cannot be read.
        /// </summary>
        private const string NotAvailable = "N/A";
        private const string LastLogLinesFieldName = "Last Log Lines";
        private const int LogLinesToDisplay = 75;

        internal static IDictionary GetCustomData(IScriptProvider scriptProvider)
        {
            Dictionary<string, string> customData = new Dictionary<string, string>();
            SafeAddCustomDataField(customData, "CLR Version", () => System.Environment.Version.ToString());
            SafeAddCustomDataField(customData, "Command Line", () => System.Environment.CommandLine);
            SafeAddCustomDataField(customData, "Country (estimate)", GetCountry);
            SafeAddCustomDataField(customData, "Current Directory", () => CurrentDirectory);
            // The key includes the count, so with 75 lines it becomes "Last Log Lines (75)".
            SafeAddCustomDataField(customData, $"{LastLogLinesFieldName} ({LogLinesToDisplay})", () => GetLastLogLines(LogLinesToDisplay));
            SafeAddCustomDataField(customData, "Loaded Assemblies (Name|Location|ProductVersion)", () => ReflectionHelper.GetLoadedAssembliesInfoString(true, true));
            SafeAddCustomDataField(customData, "Main Module", () => Process.GetCurrentProcess().MainModule.FileVersionInfo.ToString());
            SafeAddCustomDataField(customData, "Main Module Runtime", GetMainModuleRunningTime);
            // If reading the OSInfo caption throws, the Environment string is stored under "OS
            // Version (string) [Default]" instead.
            SafeAddCustomDataField(customData, "OS Version (string)", () => OSInfo.Instance.Caption, () => OSVersion.VersionString);
            SafeAddCustomDataField(customData, "Script Character Count", () => GetScriptCharacterCount(scriptProvider));
            SafeAddCustomDataField(customData, "Script Size (UTF-8)", () => GetScriptSize(scriptProvider));
            // Picks the daylight or standard zone name according to whether daylight saving
            // applies at the current local time.
            SafeAddCustomDataField(customData, "Timezone", () => TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) ? TimeZone.CurrentTimeZone.DaylightName : TimeZone.CurrentTimeZone.StandardName);
            AddZalrilioUserCustomDataIfApplicable(customData);
            return customData;
        }

        private static void AddZalrilioUserCustomDataIfApplicable(Dictionary<string, string> customData)
        {
            if (UserUtils.IsZalrilio)
            {
                SafeAddCustomDataField(customData, "User Domain", () => UserDomainName);
                SafeAddCustomDataField(customData, "User Name", () => UserName);
            }
        }

        /// <summary>
        /// Based on the current region settings; for example, this gives "United Kingdom (GBR)".
        /// </summary>
        private static string GetCountry()
        {
            return RegionInfo.CurrentRegion.EnglishName + " (" + RegionInfo.CurrentRegion.ThreeLetterWindowsRegionName + ")";
        }

        /// <summary>
        /// Buffers are flushed first so the newest entries are on disk before the file is read.
        /// </summary>
        private static string GetLastLogLines(int numberOfLogLines)
        {
            LogService.FlushAllBuffers();
            var currentLogFile = LogService.GetFileAppenderPath();

            if (string.IsNullOrEmpty(currentLogFile))
            {
                return "Log file not available/created!";
            }

            // Lines are read backwards from the end of the file, up to the requested count, and
            // then reversed back into chronological order.
            return string.Join(NewLine, FileUtils.ReverseEnumerateLinesFromFile(currentLogFile, false, numberOfLogLines)
                                                 .Reverse());
        }

        private static string GetScriptCharacterCount(IScriptProvider scriptProvider)
        {
            // EndIndex is used as the character count. The size estimate assumes one byte per
            // character.
            return scriptProvider != null ? $"{scriptProvider.EndIndex} characters (~ {FileUtils.FormatFileSize(scriptProvider.EndIndex, RaygunConsts.SizeFloatingPrecision)} with ASCII encoding)" : NotAvailable;
        }

        private static string GetScriptSize(IScriptProvider scriptProvider)
        {
            if (scriptProvider == null)
            {
                return NotAvailable;
            }

            try
            {
                // Reads the full script text, so the cost grows with the script's size.
                var scriptText = scriptProvider.GetAllText();
                // The UTF-8 byte count differs from the ASCII estimate above when the script
                // contains non-ASCII characters.
                return $"{FileUtils.FormatFileSize(Encoding.UTF8.GetByteCount(scriptText), RaygunConsts.SizeFloatingPrecision)} (approximate)";
            }
            catch
            {
                // Must always catch exceptions, otherwise it will not be reported anyway
                return NotAvailable;
            }
        }

        private static string GetMainModuleRunningTime()
        {
            // The start time is converted to UTC so it can be subtracted from UtcNow without
            // local-time offsets.
            var runningTime = DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime();
            return $"{Duration.GetDurationHms(runningTime, false)} ({(int)runningTime.TotalMilliseconds} ms)";
        }

        /// <summary>
        /// The default is tried only once, under "&lt;name&gt; [Default]", and without a further
        /// default. If it also fails, the record becomes "Missing Field '&lt;name&gt; [Default]'
        /// [Exception]".
        /// </summary>
        internal static void SafeAddCustomDataField(IDictionary customData, string fieldName, Func<string> getFieldValue, Func<string> getDefaultFieldValue = null)
        {
            try
            {
                // Uses the indexer, so a repeated field name overwrites the earlier value.
                customData[fieldName] = getFieldValue();
            }
            catch (Exception ex)
            {
                if (getDefaultFieldValue != null)
                {
                    SafeAddCustomDataField(customData, $"{fieldName} [Default]", getDefaultFieldValue);
                }
                else
                {
                    customData.Add($"Missing Field '{fieldName}' [Exception]", ex.ToString());
                }
            }
        }
    }
}
