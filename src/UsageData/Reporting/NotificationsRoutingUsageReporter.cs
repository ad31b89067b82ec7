/*
 * Forwards each product and feature event to the wrapped reporter first, then turns it into a
 * UsageEvent for the notification processor. Feature payloads are flattened to name-to-string
 * dictionaries. In the chain UsageReportingService builds, the wrapped reporter includes the
 * filtering, rate limiting and opt-out layers. As a result, events those layers drop still reach
 * the notification processor. If the inner call throws, the notification is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using ZalriLio.Notifications.Usage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	internal sealed class NotificationsRoutingUsageReporter : IUsageReporter
	{
		private readonly IUsageReporter _usageReporter;
		private readonly INotificationProcessor _notificationProcessor;

		public NotificationsRoutingUsageReporter(IUsageReporter usageReporter, INotificationProcessor notificationProcessor)
		{
			_usageReporter = usageReporter;
			_notificationProcessor = notificationProcessor;
		}

		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
			_usageReporter.ReportProductUsage(productUsageEventType);
			
			// Product events carry only their name, with no payload.
			var usageEvent = new UsageEvent(UsageEventType.ProductUsage, productUsageEventType.EventType);
			_notificationProcessor.Process(usageEvent);
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
			_usageReporter.ReportFeatureUsage(eventName, payload);

			// A null payload, or two items with the same name, makes ToDictionary throw after the
			// event has already been forwarded, so it is sent but not notified. Null values become
			// null strings.
			var usageEvent = new UsageEvent(UsageEventType.FeatureUsage, eventName, payload.ToDictionary(p => p.Name, p => p.Value?.ToString()));
			_notificationProcessor.Process(usageEvent);
		}

		public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
		{
			_usageReporter.ReportFeatureUsage(featureUsageEventType);

			// Keys are already unique here, so only a null Payload makes this throw; null values
			// become null strings.
			var usageEvent = new UsageEvent(UsageEventType.FeatureUsage, featureUsageEventType.EventType, featureUsageEventType.Payload.ToDictionary(p => p.Key, p => p.Value?.ToString()));
			_notificationProcessor.Process(usageEvent);
		}

		/// <summary>
		/// Telemetry is passed on but never notified.
		/// </summary>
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
