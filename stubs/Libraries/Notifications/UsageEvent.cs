// Stand-in for the maker's in-product notifications library (ZalriLio.Notifications), which no
// registry serves.
using System.Collections.Generic;

namespace ZalriLio.Notifications.Usage
{
    public enum UsageEventType
    {
        ProductUsage,
        FeatureUsage
    }

    public sealed class UsageEvent
    {
        public UsageEvent(UsageEventType type, string name, IDictionary<string, string> payload = null)
        {
            Type = type;
            Name = name;
            Payload = payload ?? new Dictionary<string, string>();
        }

        public UsageEventType Type { get; }
        public string Name { get; }
        public IDictionary<string, string> Payload { get; }
    }
}
