/*
 * Drops feature and telemetry events whose payload has an entry named DO_NOT_SEND, and forwards
 * everything else unchanged. Product events, license info and the two queries always pass straight
 * through. The check uses only the entry's name, never its value.
 */
using System.Collections.Generic;
using System.Linq;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	public sealed class FilteringUsageReporter : IUsageReporter
	{
		/// <summary>
		/// Any payload item or dictionary key with exactly this name suppresses the whole event,
		/// whatever value it holds.
		/// </summary>
		public const string IgnorePayloadToken = "DO_NOT_SEND";

		private readonly IUsageReporter _usageReporter;

		public FilteringUsageReporter(IUsageReporter usageReporter)
		{
			_usageReporter = usageReporter;
		}

		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
			_usageReporter.ReportProductUsage(productUsageEventType);
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
			// A null payload is forwarded, and so is an empty array, because All is true for no
			// items. Items "a" and "DO_NOT_SEND" together drop the event.
			if (payload == null || payload.All(p => p.Name != IgnorePayloadToken))
				_usageReporter.ReportFeatureUsage(eventName, payload);
		}

		/// <summary>
		/// Dropped when the payload holds the DO_NOT_SEND key, as FilteringUsageSession does.
		/// </summary>
		public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
		{
			if (ShouldSend(featureUsageEventType.Payload))
				_usageReporter.ReportFeatureUsage(featureUsageEventType);
		}

		public void ReportTelemetry(TelemetryEventType telemetryEventType)
		{
			if (ShouldSend(telemetryEventType.Payload))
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

		/// <summary>
		/// A null payload counts as sendable; otherwise the event is held back when the key is
		/// present.
		/// </summary>
		private static bool ShouldSend(IDictionary<string, object> payload)
			=> payload == null || !payload.ContainsKey(IgnorePayloadToken);
	}
}
