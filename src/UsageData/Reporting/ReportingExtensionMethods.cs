/*
 * Rounds doubles to three decimal places for usage payloads; for example, 2.71828 is reported as
 * 2.718.
 */
using System;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    public static class ReportingExtensionMethods
    {
        public static double FormatForReporting(this double value)
        {
            return Math.Round(value, Precision);
        }

        private const int Precision = 3;

    }
}
