// Stand-in for the maker's in-product notifications library (ZalriLio.Notifications), which no
// registry serves.
namespace ZalriLio.Notifications.Usage
{
    public interface INotificationProcessor
    {
        void Process(UsageEvent usageEvent);
    }

    public static class NotificationProcessorFactory
    {
        /// <summary>
        /// A processor that hands every event to the hub.
        /// </summary>
        public static INotificationProcessor Create(NotificationsHub notificationsHub)
        {
            return new HubNotificationProcessor(notificationsHub);
        }

        private sealed class HubNotificationProcessor : INotificationProcessor
        {
            private readonly NotificationsHub _notificationsHub;

            public HubNotificationProcessor(NotificationsHub notificationsHub)
            {
                _notificationsHub = notificationsHub;
            }

            public void Process(UsageEvent usageEvent) => _notificationsHub.Receive(usageEvent);
        }
    }
}
