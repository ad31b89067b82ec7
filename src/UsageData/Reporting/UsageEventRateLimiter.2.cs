using System;
using System.Collections.Generic;
using ZalriLio.SqlPrompt.Core.DateAndTime;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    /// <summary>
    /// Remembers when each event name was last sent and skips repeats inside the minimum interval.
    /// The dictionary has no locking, so concurrent callers need outside synchronisation.
    /// </summary>
    internal sealed class UsageEventRateLimiter
    {
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly TimeSpan _minimumTimeBetweenReportingDuplicateUsageEvents;
        private readonly Dictionary<string,DateTime> _lastSentLookup = new Dictionary<string, DateTime>();

        public UsageEventRateLimiter(IDateTimeProvider dateTimeProvider, TimeSpan minimumTimeBetweenReportingDuplicateUsageEvents)
        {
            _dateTimeProvider = dateTimeProvider;
            _minimumTimeBetweenReportingDuplicateUsageEvents = minimumTimeBetweenReportingDuplicateUsageEvents;
        }

        public bool SendEvent(string eventName, Action sendEventCallback)
        {
            // Names never seen before are always sent.
            if (_lastSentLookup.TryGetValue(eventName, out var lastSent) && _dateTimeProvider.UtcNow - lastSent < _minimumTimeBetweenReportingDuplicateUsageEvents)
            {
                return false;
            }
            // The timestamp is recorded only after the callback returns, so a callback that throws
            // leaves the event free to retry at once.
            sendEventCallback();
            _lastSentLookup[eventName] = _dateTimeProvider.UtcNow;
            return true;
        }
    }
}
