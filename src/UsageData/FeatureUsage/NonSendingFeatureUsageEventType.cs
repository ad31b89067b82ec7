using System.Collections.Generic;

using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage.Payloads;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;

/// <summary>
/// <inheritdoc cref="FeatureUsageEventType"/>
///
/// Feature usage event type that has the marker "DO_NOT_SEND", meaning this should not be sent to the usage reporting service.
/// </summary>
public sealed class NonSendingFeatureUsageEventType : FeatureUsageEventType
{
    /// <summary>
    /// The payload passed in receives the marker, so a caller's dictionary gains a "DO_NOT_SEND"
    /// key.
    /// </summary>
    public NonSendingFeatureUsageEventType(
        HostEnvironment hostEnvironment,
        string eventType,
        IDictionary<string, object> payload = null)
        : base(hostEnvironment, eventType, payload)
    {
        // Add throws if the payload already holds "DO_NOT_SEND", so a payload that already carries
        // the marker cannot be passed in.
        Payload.Add("DO_NOT_SEND", null);
    }
}
