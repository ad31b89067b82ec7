/*
 * A decorator that writes product and feature events to the debug output and then forwards them to
 * the wrapped reporter. License info and the two queries pass through without output. Debug.Write
 * is compiled only when DEBUG is defined, so other builds write nothing but still forward.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	internal sealed class DebugUsageReporter : IUsageReporter
	{
		private readonly IUsageReporter _usageReporter;

		public DebugUsageReporter(IUsageReporter usageReporter)
		{
			_usageReporter = usageReporter;
		}

		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
			// Output comes before forwarding, so the line appears even if the inner reporter then
			// throws.
			OutputToDebug("PUR", productUsageEventType.EventType);
			_usageReporter.ReportProductUsage(productUsageEventType);
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
			OutputToDebug("FUR", eventName, payload);
			_usageReporter.ReportFeatureUsage(eventName, payload);
		}

		public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
		{
			_usageReporter.ReportLicenseInfo(identifiableInformation, nonIdentifiableInformation);
		}

		public string GetUserPfurId()
			=> _usageReporter.GetUserPfurId();

		public bool CanSendProductReports()
			=> _usageReporter.CanSendProductReports();
		
		private static void OutputToDebug(string description, string eventType, PayloadItem[] payload = null)
		{
			// ReportFeatureUsage("x", new PayloadItem("a", 1)) writes "SQL PROMPT [FUR]: x"
			// followed by "SQL PROMPT [FUR]:    a = 1".
			var preamble = $"SQL PROMPT [{description}]";
			var outputStringBuilder = new StringBuilder();

			outputStringBuilder.AppendLine(preamble + ": " + eventType);
			if (payload != null)
			{
				foreach (var payloadItem in payload)
					outputStringBuilder.AppendLine($"{preamble}:    {payloadItem.Name} = {payloadItem.Value}");
			}
			Debug.Write(outputStringBuilder.ToString());
		}
	}
}
