/*
 * Telemetry event names with payloads. The constructor is private, so events are created only
 * through the static factory fields.
 */
using System;
using System.Collections.Generic;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry
{
    public sealed class TelemetryEventType
    {
        public string EventType { get; }
        public IDictionary<string, object> Payload { get; }

        private TelemetryEventType(string eventType, IDictionary<string, object> payload = null)
        {
            EventType = eventType;
            Payload = payload;
        }

        /// <summary>
        /// Takes any IFeatureReportingPayload and builds a new "candidatecompleted.fromlist" event
        /// from its dictionary on each call.
        /// </summary>
        public static readonly Func<IFeatureReportingPayload, TelemetryEventType> SingleCandidateCompletedFromList =
            r => new TelemetryEventType("candidatecompleted.fromlist", r.ToDictionary());
    }
}
