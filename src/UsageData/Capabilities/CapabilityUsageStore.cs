using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities
{
	/// <summary>
	/// Keeps the usage map as JSON in CapabilityUsages.json. No file yet means nothing was used.
	/// </summary>
	internal sealed class CapabilityUsageStore : ICapabilityUsageStore
	{
		private readonly CapabilityUsageFilePath _filePath;

		public CapabilityUsageStore(CapabilityUsageFilePath filePath)
		{
			_filePath = filePath;
		}

		public Dictionary<string, DateTime> Load()
		{
			if (!File.Exists(_filePath.Path))
				return new Dictionary<string, DateTime>();

			return JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(File.ReadAllText(_filePath.Path));
		}

		public void Save(Dictionary<string, DateTime> usages)
		{
			File.WriteAllText(_filePath.Path, JsonConvert.SerializeObject(usages, Formatting.Indented));
		}
	}
}
