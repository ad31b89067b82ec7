/*
 * Pairs an event name with a payload dictionary and always adds the host environment to that
 * payload.
 */
using System.Collections.Generic;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage
{
    public class FeatureUsageEventType
    {
        public string EventType { get; }
        public IDictionary<string, object> Payload { get; }

        public FeatureUsageEventType(HostEnvironment hostEnvironment, string eventType, IDictionary<string, object> payload = null)
        {
            EventType = eventType;
            Payload = payload ?? new Dictionary<string, object>();
            // The caller's dictionary is changed in place, and Add throws if it already holds a
            // "hostEnvironment" key.
            Payload.Add("hostEnvironment", hostEnvironment.ToString());
        }
    }
}
