/*
 * Lazily builds one process-wide reporter chain under a lock and returns the same instance to
 * every caller. From the outside in, the chain is error handling, rate limiting and the core
 * UsageReporter. Below those sit an optional notification session, the DO_NOT_SEND filter and the
 * session from UsageSessionFactory. The hub is read only while the chain is built, so
 * SetNotificationsHub must run before the first get when notifications are wanted. Flush disposes
 * the underlying session.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using log4net;
using ZalriLio.Notifications;
using ZalriLio.Notifications.Usage;
using ZalriLio.Usage.Client;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage.Payloads;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    public static class UsageReportingService
    {
        private static readonly object s_UsageLock = new object();
        private static IUsageReporter s_UsageReporter;
        private static IDisposableUsageSession s_UsageSession;
        private static NotificationsHub s_NotificationsHub;

        public static void SetNotificationsHub(NotificationsHub notificationsHub)
        {
            s_NotificationsHub = notificationsHub;
        }
        
        public static IUsageReporter GetUsageReporter(bool calledFromWithinUiApplication = true)
        {
            return GetUsageReporterInternal(calledFromWithinUiApplication, true);
        }

        public static IUsageReporter GetUsageReporterForAds()
        {
            return GetUsageReporterInternal(false, false);
        }

        /// <summary>
        /// The flags matter only on the first call; later calls return the cached chain whatever
        /// they pass. For example, GetUsageReporterForAds after GetUsageReporter gets the instance
        /// that checked for a hub.
        /// </summary>
        private static IUsageReporter GetUsageReporterInternal(bool requiresToolWindowService, bool reportEnvironmentInfo)
        {
            lock (s_UsageLock)
            {
                if (s_UsageReporter == null)
                {
                    var isLicensingDesignTime = LicenseManager.UsageMode == LicenseUsageMode.Designtime;

                    // In design-time licensing mode the hub check is skipped, and the chain is
                    // built without notifications.
                    if (requiresToolWindowService && !isLicensingDesignTime && s_NotificationsHub == null)
                    {
                        throw new InvalidOperationException("In-product notifications are enabled, but no tool window service has been set");
                    }

                    var usageSessionFactory = CreateUsageSessionFactory();

                    s_UsageSession = usageSessionFactory.StartUsageSession();

                    // Filtering sits directly on the real session, so the notification layer still
                    // sees events marked DO_NOT_SEND before they are dropped.
                    IUsageSession usageSession = new FilteringUsageSession(s_UsageSession);

                    if (s_NotificationsHub != null)
                    {
                        usageSession = NotificationUsageSessionFactory.Create(usageSession, s_NotificationsHub);
                    }

                    var usageReporter = new ErrorHandlingUsageReporter(
                        new RateLimitingUsageReporter(
                            new UsageReporter(AppInsightsClient.Client, usageSession, usageSessionFactory.UserIdProvider, usageSessionFactory.IsProductUsageEnabled, HostEnvironment.Unknown),
                            new StandardDateTimeProvider(),
                            TimeSpan.FromHours(2),
                            TimeSpan.Zero,
                            TimeSpan.Zero));

                    if (reportEnvironmentInfo)
                    {
                        // This is sent through the full chain before caching, so the
                        // error-handling layer catches any failure here and the reporter is still
                        // cached.
                        usageReporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.EnvironmentInfo(EnvironmentPayload.ForSsms()));
                    }

                    s_UsageReporter = usageReporter;
                }
                return s_UsageReporter;
            }
        }

        private static UsageSessionFactory CreateUsageSessionFactory()
        {
            var log = LogService.GetLogger(typeof(UsageReporter));
            var usageLogger = new DefaultUsageLogger(log.Debug, log.Debug);
            
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            
            // The three-second DisposalTimeOut applies when Flush disposes the session.
            return new UsageSessionFactory("sql-prompt", version, usageLogger)
            {
                DisposalTimeOut = TimeSpan.FromSeconds(3)
            };
        }
        
        public static void Flush()
        {
            s_UsageSession?.Dispose();
        }

        public static void UseDummyUsageReporter()
        {
            // Once set, GetUsageReporter returns this dummy because the cached reporter is no
            // longer null. If this runs before the first get, no session is ever started.
            s_UsageReporter = new DummyUsageReporter();
        }
    }
}
