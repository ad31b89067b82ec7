/*
 * Remembers, for each event name, when its callback last ran. A callback is skipped when the same
 * name comes back within the minimum interval. The times are kept only in memory for this
 * instance.
 */
using System;
using System.Collections.Generic;
using ZalriLio.SqlPrompt.Core.DateAndTime;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	internal sealed class UsageEventRateLimiter
	{
		private readonly IDateTimeProvider _dateTimeProvider;

		private readonly TimeSpan _minimumTimeBetweenReportingDuplicateUsageEvents;

		private readonly Dictionary<string, DateTime> _lastSentLookup = new Dictionary<string, DateTime>();

		public UsageEventRateLimiter(IDateTimeProvider dateTimeProvider, TimeSpan minimumTimeBetweenReportingDuplicateUsageEvents)
		{
			_dateTimeProvider = dateTimeProvider;
			_minimumTimeBetweenReportingDuplicateUsageEvents = minimumTimeBetweenReportingDuplicateUsageEvents;
		}

		public bool SendEvent(string eventName, Action sendEventCallback)
		{
			// An unseen name always runs. The check is strictly less-than, so a call exactly one
			// interval later runs.
			if (_lastSentLookup.TryGetValue(eventName, out var timeLastSent)
				&& _dateTimeProvider.UtcNow - timeLastSent < _minimumTimeBetweenReportingDuplicateUsageEvents)
				return false;

			// The time is stored only after the callback returns. If the callback throws, nothing
			// is recorded and the next call tries again; otherwise the interval counts from the
			// end of the send.
			sendEventCallback();
			_lastSentLookup[eventName] = _dateTimeProvider.UtcNow;
			return true;
		}
	}
}
