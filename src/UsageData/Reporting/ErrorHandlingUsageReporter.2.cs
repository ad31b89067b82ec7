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
    /// <summary>
    /// Decorator that keeps reporting failures from reaching the host: every exception from the
    /// inner reporter is logged as a warning and swallowed.
    /// </summary>
    internal sealed class ErrorHandlingUsageReporter : IUsageReporter
    {
        private static readonly ILog s_Log = LogService.GetLogger(typeof(ErrorHandlingUsageReporter));
        private readonly IUsageReporter _usageReporter;

        public ErrorHandlingUsageReporter(IUsageReporter usageReporter)
        {
            _usageReporter = usageReporter;
        }

        public void ReportProductUsage(ProductUsageEventType productUsageEventType)
        {
            try
            {
                _usageReporter.ReportProductUsage(productUsageEventType);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
        {
            try
            {
                _usageReporter.ReportFeatureUsage(featureUsageEventType);
            }
            catch (Exception e)
            {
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

        public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
        {
            try
            {
                _usageReporter.ReportLicenseInfo(identifiableInformation, nonIdentifiableInformation);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Returns null on failure, so callers must handle a missing id.
        /// </summary>
        public string GetUserPfurId()
        {
            try
            {
                return _usageReporter.GetUserPfurId();
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }
        
        /// <summary>
        /// Fails closed: if the inner check throws, product reports are treated as not allowed.
        /// </summary>
        public bool CanSendProductReports()
        {
            try
            {
                return _usageReporter.CanSendProductReports();
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the public method that caught the error, so the log names
        /// which report failed without passing it explicitly.
        /// </summary>
        private void HandleError(Exception exception, [CallerMemberName] string memberName = "unknown")
        {
            s_Log.Warn($"Error during usage reporting ({memberName})", exception);
        }
    }
}
