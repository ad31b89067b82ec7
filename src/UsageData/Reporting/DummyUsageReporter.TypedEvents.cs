/*
 * Accepts feature-usage and telemetry events and drops them, so callers keep working after
 * UsageReportingService.UseDummyUsageReporter while nothing is sent.
 */
using System.Collections.Generic;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    public sealed partial class DummyUsageReporter : IUsageReporter
    {
        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
        {
        }

        public void ReportTelemetry(TelemetryEventType telemetryEventType)
        {
        }
    }
}
