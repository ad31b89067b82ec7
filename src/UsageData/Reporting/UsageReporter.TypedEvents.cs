/*
 * Hands a feature-usage or telemetry event's name and payload dictionary to this reporter's usage
 * session. UsageReportingService builds that session on top of a FilteringUsageSession.
 */
using System.Collections.Generic;
using ZalriLio.Usage.Client;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    internal sealed partial class UsageReporter : IUsageReporter
    {
        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
        {
            _usageSession.ReportFeatureUsage(featureUsageEventType.EventType, featureUsageEventType.Payload);
        }

        public void ReportTelemetry(TelemetryEventType telemetryEventType)
        {
            _usageSession.ReportTelemetry(telemetryEventType.EventType, telemetryEventType.Payload);
        }
    }
}
