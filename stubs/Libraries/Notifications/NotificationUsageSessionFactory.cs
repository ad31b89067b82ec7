// Stand-in for the maker's in-product notifications library (ZalriLio.Notifications), which no
// registry serves.
using System.Collections.Generic;
using System.Linq;
using ZalriLio.Usage.Client;

namespace ZalriLio.Notifications.Usage
{
    public static class NotificationUsageSessionFactory
    {
        /// <summary>
        /// A session that passes everything to the inner one, then hands product and feature
        /// events to the hub.
        /// </summary>
        public static IUsageSession Create(IUsageSession usageSession, NotificationsHub notificationsHub)
        {
            return new NotificationUsageSession(usageSession, NotificationProcessorFactory.Create(notificationsHub));
        }

        private sealed class NotificationUsageSession : IUsageSession
        {
            private readonly IUsageSession _usageSession;
            private readonly INotificationProcessor _notificationProcessor;

            public NotificationUsageSession(IUsageSession usageSession, INotificationProcessor notificationProcessor)
            {
                _usageSession = usageSession;
                _notificationProcessor = notificationProcessor;
            }

            public void ReportProductUsage(string eventType, object payload = null)
            {
                _usageSession.ReportProductUsage(eventType, payload);
                _notificationProcessor.Process(new UsageEvent(UsageEventType.ProductUsage, eventType, ToStrings(payload)));
            }

            public void ReportFeatureUsage(string eventType, object payload)
            {
                _usageSession.ReportFeatureUsage(eventType, payload);
                _notificationProcessor.Process(new UsageEvent(UsageEventType.FeatureUsage, eventType, ToStrings(payload)));
            }

            public void ReportTelemetry(string eventType, object payload)
                => _usageSession.ReportTelemetry(eventType, payload);

            public void ReportLicenseInformation(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
                => _usageSession.ReportLicenseInformation(identifiableInformation, nonIdentifiableInformation);

            private static IDictionary<string, string> ToStrings(object payload)
                => (payload as IDictionary<string, object>)?.ToDictionary(p => p.Key, p => p.Value?.ToString());
        }
    }
}
