/*
 * Gives each event category its own UsageEventRateLimiter, so product usage, feature usage and
 * telemetry each have a separate time window on a shared clock. A report call hands its limiter
 * the event name and a lambda that calls the inner reporter. The inner call only happens if the
 * limiter runs that lambda. License info, the user id and the product-report check skip limiting
 * and go straight to the inner reporter.
 */
using System;
using System.Collections.Generic;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    internal sealed class RateLimitingUsageReporter : IUsageReporter
    {
        private readonly IUsageReporter _usageReporter;
        private readonly UsageEventRateLimiter _productUsageEventRateLimiter;
        private readonly UsageEventRateLimiter _featureUsageEventRateLimiter;
        private readonly UsageEventRateLimiter _telemetryUsageEventRateLimiter;

        /// <summary>
        /// With the values UsageReportingService passes in, product usage gets a two-hour window,
        /// and feature usage and telemetry get TimeSpan.Zero.
        /// </summary>
        public RateLimitingUsageReporter(IUsageReporter usageReporter, IDateTimeProvider dateTimeProvider, TimeSpan productUsageRateLimit, TimeSpan featureUsageRateLimit, TimeSpan telemetryRateLimit)
        {
            _usageReporter = usageReporter;
            _productUsageEventRateLimiter = new UsageEventRateLimiter(dateTimeProvider, productUsageRateLimit);
            _featureUsageEventRateLimiter = new UsageEventRateLimiter(dateTimeProvider, featureUsageRateLimit);
            _telemetryUsageEventRateLimiter = new UsageEventRateLimiter(dateTimeProvider, telemetryRateLimit);
        }

        public void ReportProductUsage(ProductUsageEventType productUsageEventType)
        {
            // The lambda captures the event object, so nothing reaches the inner reporter until
            // the limiter invokes it.
            _productUsageEventRateLimiter.SendEvent(productUsageEventType.EventType, () => _usageReporter.ReportProductUsage(productUsageEventType));
        }

        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
        {
            _featureUsageEventRateLimiter.SendEvent(featureUsageEventType.EventType, () => _usageReporter.ReportFeatureUsage(featureUsageEventType));
        }

        /// <summary>
        /// Uses the same feature limiter as the typed overload, so raw event names and typed
        /// EventType strings go through one limiter instance.
        /// </summary>
        public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
        {
            _featureUsageEventRateLimiter.SendEvent(eventName, () => _usageReporter.ReportFeatureUsage(eventName, payload));
        }

        public void ReportTelemetry(TelemetryEventType telemetryEventType)
        {
            _telemetryUsageEventRateLimiter.SendEvent(telemetryEventType.EventType, () => _usageReporter.ReportTelemetry(telemetryEventType));
        }

        /// <summary>
        /// Not rate limited: license data is forwarded on every call.
        /// </summary>
        public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
        {
            _usageReporter.ReportLicenseInfo(identifiableInformation, nonIdentifiableInformation);
        }

        public string GetUserPfurId()
        {
            return _usageReporter.GetUserPfurId();
        }
        
        public bool CanSendProductReports()
        {
            return _usageReporter.CanSendProductReports();
        }
    }
}
