using System.Collections.Generic;
using ZalriLio.Usage.Client;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    /// <summary>
    /// Innermost reporter that forwards events to the usage session and answers identity and
    /// consent queries from values supplied at construction.
    /// </summary>
    internal sealed class UsageReporter : IUsageReporter
    {
        private readonly IUsageSession _usageSession;
        private readonly IUserIdProvider _userIdProvider;
        private readonly bool _isProductUsageEnabled;

        public UsageReporter(IUsageSession usageSession, IUserIdProvider userIdProvider, bool isProductUsageEnabled)
        {
            _usageSession = usageSession;
            _userIdProvider = userIdProvider;
            _isProductUsageEnabled = isProductUsageEnabled;
        }

        public void ReportProductUsage(ProductUsageEventType productUsageEventType)
        {
            // Product usage events carry only their name; no payload is forwarded.
            _usageSession.ReportProductUsage(productUsageEventType.EventType);
        }

        public void ReportFeatureUsage(FeatureUsageEventType featureUsageEventType)
        {
            _usageSession.ReportFeatureUsage(featureUsageEventType.EventType, featureUsageEventType.Payload);
        }

        public void ReportTelemetry(TelemetryEventType telemetryEventType)
        {
            _usageSession.ReportTelemetry(telemetryEventType.EventType, telemetryEventType.Payload);
        }

        /// <summary>
        /// Identifiable and non-identifiable details are kept apart so the session can treat them
        /// differently.
        /// </summary>
        public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
        {
            _usageSession.ReportLicenseInformation(identifiableInformation, nonIdentifiableInformation);
        }

        /// <summary>
        /// Returns the non-identifying user id from the provider, not any personal identifier.
        /// </summary>
        public string GetUserPfurId()
        {
            return _userIdProvider.NonIdentifyingUserId;
        }
        
        /// <summary>
        /// Fixed at construction; changes to the setting later do not affect this instance.
        /// </summary>
        public bool CanSendProductReports()
        {
            return _isProductUsageEnabled;
        }
    }
}
