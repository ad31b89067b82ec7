/*
 * Lets each product event name through at most once per given interval and passes every other call
 * on unchanged. The last-sent times live in this instance's limiter, so they are per reporter and
 * start empty on each run. UsageReportingService uses a two-hour interval.
 */
using System;
using System.Collections.Generic;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	internal sealed class ProductUsageRateLimitingUsageReporter : IUsageReporter
	{
		private readonly IUsageReporter _usageReporter;
		private readonly UsageEventRateLimiter _productUsageEventRateLimiter;

		public ProductUsageRateLimitingUsageReporter(IUsageReporter usageReporter, IDateTimeProvider dateTimeProvider, TimeSpan productUsageRateLimit)
		{
			_usageReporter = usageReporter;
			// Each reporter gets its own limiter, so two instances do not share limits.
			_productUsageEventRateLimiter = new UsageEventRateLimiter(dateTimeProvider, productUsageRateLimit);
		}

		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
			// Keyed by the EventType string. A suppressed event is dropped, not delayed. With two
			// hours, an event sent at 10:00 is dropped at 11:00 and sent again at 12:30.
			_productUsageEventRateLimiter.SendEvent(productUsageEventType.EventType,
				() => _usageReporter.ReportProductUsage(productUsageEventType));
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
			_usageReporter.ReportFeatureUsage(eventName, payload);
		}

		public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
		{
			_usageReporter.ReportFeatureUsage(featureUsageEventType);
		}

		public void ReportTelemetry(TelemetryEventType telemetryEventType)
		{
			_usageReporter.ReportTelemetry(telemetryEventType);
		}

		public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
		{
			_usageReporter.ReportLicenseInfo(identifiableInformation, nonIdentifiableInformation);
		}

		public string GetUserPfurId()
			=> _usageReporter.GetUserPfurId();

		public bool CanSendProductReports()
			=> _usageReporter.CanSendProductReports();
	}
}
