/*
 * A reporter whose methods here send nothing and whose queries return fixed values;
 * UsageReportingService installs it through DisableUsageReporting.
 */
using System.Collections.Generic;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	public sealed partial class DummyUsageReporter : IUsageReporter
	{
		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
		}

		public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
		{
		}

		public string GetUserPfurId()
		{
			return "dummy-user-pfur-id";
		}

		public bool CanSendProductReports()
		{
			// Still answers true, so callers asking this reporter are told product reports may be
			// sent even though nothing goes out.
			return true;
		}
	}
}
