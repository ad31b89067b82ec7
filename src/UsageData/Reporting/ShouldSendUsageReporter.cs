/*
 * An opt-out switch: if ZALRILIO_DISABLE_TELEMETRY is set when this reporter is built, each report
 * method here does nothing, while the two queries still forward. The variable is read only in the
 * constructor, so changing it later has no effect on an existing instance.
 */
using System;
using System.Collections.Generic;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	internal sealed class ShouldSendUsageReporter : IUsageReporter
	{
		public const string DisableTelemetryEnvironmentVariable = "ZALRILIO_DISABLE_TELEMETRY";
		
		private readonly IUsageReporter _usageReporter;
		private readonly bool _shouldSend;

		public ShouldSendUsageReporter(IUsageReporter usageReporter)
		{
			_usageReporter = usageReporter;

			// Any value, even "0" or "false", disables sending; only an unset variable allows it.
			_shouldSend = Environment.GetEnvironmentVariable(DisableTelemetryEnvironmentVariable) == null;
		}

		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
			if (_shouldSend)
				_usageReporter.ReportProductUsage(productUsageEventType);
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
			if (_shouldSend)
				_usageReporter.ReportFeatureUsage(eventName, payload);
		}

		public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
		{
			if (_shouldSend)
				_usageReporter.ReportFeatureUsage(featureUsageEventType);
		}

		public void ReportTelemetry(TelemetryEventType telemetryEventType)
		{
			if (_shouldSend)
				_usageReporter.ReportTelemetry(telemetryEventType);
		}

		public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
		{
			if (_shouldSend)
				_usageReporter.ReportLicenseInfo(identifiableInformation, nonIdentifiableInformation);
		}

		/// <summary>
		/// The queries bypass the switch, so CanSendProductReports can still report true while
		/// every report here is discarded.
		/// </summary>
		public string GetUserPfurId()
			=> _usageReporter.GetUserPfurId();

		public bool CanSendProductReports()
			=> _usageReporter.CanSendProductReports();
	}
}
