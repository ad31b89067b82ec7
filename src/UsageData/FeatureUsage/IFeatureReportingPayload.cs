/*
 * Lets a feature-usage payload expose its contents as name-to-value pairs.
 */
using System.Collections.Generic;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage
{
    public interface IFeatureReportingPayload
    {
        IDictionary<string, object> ToDictionary();
    }
}
