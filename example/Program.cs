/*
 * Runs the reporting pipeline end to end from a console host. Logging, the notifications hub and
 * the Ninject kernel are set up first, and the kernel gets bindings for the data folder and the
 * clock before any service is resolved. Events are then reported, the hub's contents printed, and
 * the reporting services flushed before exit.
 */
using System;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Ninject;
using ZalriLio.Notifications;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SqlPrompt.Core.IO.ApplicationData;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting;
using ZalriLio.SQLPrompt.UsageReporting.UsageData;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;

namespace ZalriLio.SQLPrompt.UsageReporting.Example
{
    /// <summary>
    /// Plays the add-in's part: sets up logging, notifications and the Ninject module, reports
    /// usage, then lets two actions fail, one silently and one through the crash dialog.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var logFile = new FileAppender { File = "example.log", Layout = new PatternLayout("%date %-5level %logger - %message%newline") };
            // The appender opens example.log only once its options are activated; without this it
            // writes nothing.
            logFile.ActivateOptions();
            // This appender is registered in the entry assembly's repository, so
            // LogService.GetFileAppenderPath returns example.log.
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), logFile);

            var notificationsHub = new NotificationsHub();
            UsageData.UsageReportingService.SetNotificationsHub(notificationsHub);

            var kernel = new StandardKernel(new UsageReportingModule());
            // ApplicationDataFilePath subclasses combine this folder with their file name, so
            // CapabilityUsages.json lands under LocalApplicationData/ZalriLio/SQL Prompt <major>.
            // Resolving ApplicationDataPath creates that folder.
            kernel.Bind<IApplicationDataPath>().To<ApplicationDataPath>();
            kernel.Bind<IDateTimeProvider>().To<StandardDateTimeProvider>();

            var usageReporter = kernel.Get<IUsageReporter>();
            var capabilityUsagePersister = kernel.Get<ICapabilityUsagePersister>();
            // Both usages are recorded first, and the single ReportUsages call below then reports
            // them through the same reporter.
            capabilityUsagePersister.RecordUsage(Capability.Onboarding);
            capabilityUsagePersister.RecordUsage(Capability.Formatting);
            capabilityUsagePersister.ReportUsages(usageReporter);

            usageReporter.ReportProductUsage(ProductUsageEventType.FormattingInvoked);
            usageReporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.SettingsExported());

            // UsageEvents is a copy taken under the hub's lock, so events that arrive later cannot
            // change the list during this loop.
            foreach (var usageEvent in notificationsHub.UsageEvents)
                Console.WriteLine($"Notified: {usageEvent.Type} {usageEvent.Name} ({string.Join(", ", usageEvent.Payload)})");

            ErrorReporter.DoWithoutUI(() => throw new InvalidOperationException("The example failed in the background."));
            ErrorReporter.Do(() => throw new InvalidOperationException("The example failed while you watched."));

            // The reports go out on background tasks; give them a moment before the process ends.
            Thread.Sleep(TimeSpan.FromSeconds(2));
            // Two services share this name in different namespaces, and each is flushed
            // separately.
            UsageData.UsageReportingService.Flush();
            UsageData.Reporting.UsageReportingService.Flush();
        }
    }
}
