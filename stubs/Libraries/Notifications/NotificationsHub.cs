// Stand-in for the maker's in-product notifications library (ZalriLio.Notifications), which no
// registry serves.
using System.Collections.Generic;
using ZalriLio.Notifications.Usage;

namespace ZalriLio.Notifications
{
    /// <summary>
    /// Keeps the usage events handed to it, for the add-in to show.
    /// </summary>
    public sealed class NotificationsHub
    {
        private readonly List<UsageEvent> _usageEvents = new List<UsageEvent>();

        public IReadOnlyList<UsageEvent> UsageEvents
        {
            get
            {
                lock (_usageEvents)
                    return _usageEvents.ToArray();
            }
        }

        internal void Receive(UsageEvent usageEvent)
        {
            lock (_usageEvents)
                _usageEvents.Add(usageEvent);
        }
    }
}
