/*
 * Test doubles for the reporting library's interfaces. RecordingUsageReporter writes each call
 * into Calls as a short "kind:name" string, or throws InvalidOperationException once Throws is
 * set, so a test can see what reached it or make it fail. RecordingEmailAddressProvider keeps
 * every address it is given and returns the latest. FixedClock returns whatever time it was set
 * to. InMemoryCapabilityUsageStore loads an empty dictionary each time and discards what is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport;
using ZalriLio.SQLPrompt.UsageReporting.UsageData;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.Tests
{
    /// <summary>
    /// Writes down each call as "kind:name", or throws on every call.
    /// </summary>
    internal sealed class RecordingUsageReporter : IUsageReporter
    {
        /// <summary>
        /// Calls are kept in call order. While Throws is set nothing is added, because Record
        /// throws before it reaches the Add.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public bool Throws { get; set; }

        public void ReportProductUsage(ProductUsageEventType productUsageEventType) => Record("product:" + productUsageEventType.EventType);
        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType) => Record("feature:" + featureUsageEventType.EventType);
        /// <summary>
        /// The payload is ignored and only the name is recorded. The prefix is the same "feature:"
        /// as the typed overload, so Calls cannot tell the two overloads apart.
        /// </summary>
        public void ReportFeatureUsage(string eventName, params PayloadItem[] payload) => Record("feature:" + eventName);
        public void ReportTelemetry(TelemetryEventType telemetryEventType) => Record("telemetry:" + telemetryEventType.EventType);
        public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation) => Record("license");

        /// <summary>
        /// Records "id" and answers with the fixed "user". When Throws is set it throws instead of
        /// answering.
        /// </summary>
        public string GetUserPfurId()
        {
            Record("id");
            return "user";
        }

        /// <summary>
        /// Consent is always granted here, after "consent" is recorded.
        /// </summary>
        public bool CanSendProductReports()
        {
            Record("consent");
            return true;
        }

        private void Record(string call)
        {
            if (Throws)
                throw new InvalidOperationException("inner reporter failed");
            Calls.Add(call);
        }
    }

    internal sealed class RecordingEmailAddressProvider : IUserEmailAddressProvider
    {
        public readonly List<string> Stored = new List<string>();

        /// <summary>
        /// Gives null until something is stored. Duplicates are kept, so a test can count how often
        /// an address was stored: Dialog_SendThenClose expects exactly one entry.
        /// </summary>
        public string GetUserEmailAddress() => Stored.LastOrDefault();
        public void SetUserEmailAddress(string emailAddress) => Stored.Add(emailAddress);
    }

    internal sealed class FixedClock : IDateTimeProvider
    {
        /// <summary>
        /// Holds default(DateTime) until a test sets it.
        /// </summary>
        public DateTime UtcNow { get; set; }
    }

    internal sealed class InMemoryCapabilityUsageStore : ICapabilityUsageStore
    {
        /// <summary>
        /// Each Load returns a new empty dictionary and Save drops its argument, so no capability
        /// usage carries over between calls.
        /// </summary>
        public Dictionary<string, DateTime> Load() => new Dictionary<string, DateTime>();
        public void Save(Dictionary<string, DateTime> usages) { }
    }
}
