/*
 * Wraps a usage session and holds back product, feature and telemetry events whose payload is a
 * string-keyed dictionary containing DO_NOT_SEND. License information is always forwarded without
 * the check.
 */
using System.Collections.Generic;
using ZalriLio.Usage.Client;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    internal sealed class FilteringUsageSession : IUsageSession
    {
        /// <summary>
        /// Only the key's presence counts; its value is never read.
        /// </summary>
        public const string IgnorePayloadToken = "DO_NOT_SEND";
        private readonly IUsageSession _usageSession;

        public FilteringUsageSession(IUsageSession usageSession)
        {
            _usageSession = usageSession;
        }

        public void ReportProductUsage(string eventType, object payload)
        {
            if (ShouldSendEvent(payload))
                _usageSession.ReportProductUsage(eventType, payload);
        }

        public void ReportFeatureUsage(string eventType, object payload)
        {
            if (ShouldSendEvent(payload))
                _usageSession.ReportFeatureUsage(eventType, payload);
        }

        public void ReportTelemetry(string eventType, object payload)
        {
            if (ShouldSendEvent(payload))
                _usageSession.ReportTelemetry(eventType, payload);
        }

        public void ReportLicenseInformation(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
        {
            _usageSession.ReportLicenseInformation(identifiableInformation, nonIdentifiableInformation);
        }

        private bool ShouldSendEvent(object payload)
        {
            // Examples: a string, an anonymous object or a null payload fails the pattern match
            // and is sent. The dictionary {"DO_NOT_SEND": false} is still dropped.
            return !(payload is IDictionary<string, object> dictionary) || !dictionary.ContainsKey(IgnorePayloadToken);
        }
    }
}
