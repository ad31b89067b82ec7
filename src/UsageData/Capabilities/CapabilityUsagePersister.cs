/*
 * Keeps the UTC time at which each capability name was first used. The map is loaded from the
 * store once in the constructor and saved whole after each new entry. Other capabilities are
 * recorded only after Onboarding is in the map. ReportUsages sends every stored entry and also
 * sends a "not used" event when onboarding was more than three days ago and nothing else has been
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities
{
	public sealed class CapabilityUsagePersister : ICapabilityUsagePersister
	{
		private readonly ICapabilityUsageStore _capabilityUsageStore;
		private readonly IDateTimeProvider _dateTimeProvider;

		private readonly Dictionary<string, DateTime> _usages;

		public CapabilityUsagePersister(ICapabilityUsageStore capabilityUsageStore,
			IDateTimeProvider dateTimeProvider)
		{
			_capabilityUsageStore = capabilityUsageStore;
			_dateTimeProvider = dateTimeProvider;

			_usages = _capabilityUsageStore.Load();
		}

		public void RecordUsage(Capability capability)
		{
			// Only the first use counts: a repeat keeps the original time and triggers no save.
			if (_usages.ContainsKey(capability))
				return;
			// Until Onboarding is stored, other capabilities are dropped, not queued. For example,
			// CodeCompletion used before onboarding is never recorded.
			if (!_usages.ContainsKey(Capability.Onboarding) && !capability.Equals(Capability.Onboarding))
				return;

			_usages.Add(capability, _dateTimeProvider.UtcNow);
			_capabilityUsageStore.Save(_usages);
		}

		public void ReportUsages(IUsageReporter usageReporter)
		{
			if (_usages.Any())
			{
				var payloadArray = _usages.Select(x =>
					new PayloadItem(x.Key,
						x.Value.ToString("s", CultureInfo.InvariantCulture))).ToArray();

				usageReporter.ReportFeatureUsage("product.capability.usages", payloadArray);
			}

			var dateOfOnboardingCompleted = GetDateOfUsage(Capability.Onboarding);
			// If onboarding is absent, the date is null, the difference is null and the lifted
			// comparison below is false, so no product.notused event is sent.
			var timeSinceTheyCompletedOnboarding = _dateTimeProvider.UtcNow - dateOfOnboardingCompleted;
			if (timeSinceTheyCompletedOnboarding > TimeSpan.FromDays(3) && !CapabilitiesHaveBeenUsed)
				usageReporter.ReportFeatureUsage("product.notused");
		}

		internal DateTime? GetDateOfUsage(Capability capability)
		{
			if (!_usages.ContainsKey(capability))
				return null;
			
			return _usages[capability];
		}

		/// <summary>
		/// Needs more than one key because Onboarding is the first entry RecordUsage accepts; any
		/// second key means some other capability was used.
		/// </summary>
		internal bool CapabilitiesHaveBeenUsed => _usages.Keys.Count > 1; 
	}
}
