/*
 * Places the file CapabilityUsages.json under whatever application data path is injected, by way
 * of the base class.
 */
using ZalriLio.SqlPrompt.Core.IO.ApplicationData;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities
{
	internal sealed class CapabilityUsageFilePath : ApplicationDataFilePath
	{
		public CapabilityUsageFilePath(IApplicationDataPath applicationDataPath) :
			base(applicationDataPath, "CapabilityUsages.json")
		{
		}
	}
}
