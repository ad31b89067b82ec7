/*
 * Reports product, feature, telemetry and license events. It also answers the two questions crash
 * reporting asks: whether product reports may be sent, and the user identifier.
 */
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;
using System.Collections.Generic;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    public interface IUsageReporter
    {
        void ReportProductUsage(ProductUsageEventType productUsageEventType);
        void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType);
        void ReportFeatureUsage(string eventName, params PayloadItem[] payload);
        void ReportTelemetry(TelemetryEventType telemetryEventType);
        void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation);
        string GetUserPfurId();
        /// <summary>
        /// When this is false, the silent crash report is dropped; the full report sent from the
        /// dialog does not ask.
        /// </summary>
        bool CanSendProductReports();
    }
}
