/*
 * Forwards feature-usage and telemetry events to the wrapped reporter and passes any exception to
 * HandleError, so a failed report does not reach the calling feature code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using log4net;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;
using ZalriLio.SqlPrompt.Core.Logging;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    internal sealed partial class ErrorHandlingUsageReporter : IUsageReporter
    {
        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
        {
            try
            {
                _usageReporter.ReportFeatureUsage(featureUsageEventType);
            }
            catch (Exception e)
            {
                // Catching Exception also covers failures in every layer beneath this one, such as
                // the rate limiter and the usage sessions that UsageReportingService stacks
                // underneath.
                HandleError(e);
            }
        }

        public void ReportTelemetry(TelemetryEventType telemetryEventType)
        {
            try
            {
                _usageReporter.ReportTelemetry(telemetryEventType);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }
    }
}
