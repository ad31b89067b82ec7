/*
 * Records which capabilities were used, then reports those usages through an IUsageReporter.
 */
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities
{
	public interface ICapabilityUsagePersister
	{
		void RecordUsage(Capability capability);
		void ReportUsages(IUsageReporter usageReporter);
	}
}
