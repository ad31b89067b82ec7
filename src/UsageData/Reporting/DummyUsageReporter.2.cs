using System.Collections.Generic;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    /// <summary>
    /// Reporter that discards every event, used to switch reporting off without null checks at call
    /// sites.
    /// </summary>
    public sealed class DummyUsageReporter : IUsageReporter
    {
        public void ReportProductUsage(ProductUsageEventType productUsageEventType)
        {
        }

        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
        {
        }

        public void ReportTelemetry(TelemetryEventType telemetryEventType)
        {
        }

        public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
        {
        }

        /// <summary>
        /// Fixed identifier so callers always receive a non-null value.
        /// </summary>
        public string GetUserPfurId()
        {
            return "dummy-user-pfur-id";
        }
        
        /// <summary>
        /// Returns true so callers proceed normally; the reports they send are dropped anyway.
        /// </summary>
        public bool CanSendProductReports()
        {
            return true;
        }
    }
}
