/*
 * Loads and saves the capability usage map: string keys, each with a DateTime.
 */
using System;
using System.Collections.Generic;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities
{
	public interface ICapabilityUsageStore
	{
		Dictionary<string, DateTime> Load();
		void Save(Dictionary<string, DateTime> usages);
	}
}
