/*
 * These xUnit tests exercise the two usage-reporting chains from end to end. Events go in through
 * each service's reporter and are read back in three places: as JSON lines from the session file
 * after a flush, as App Insights event properties, and as usage events on the notifications hub.
 * Capability usage runs first through a Ninject kernel that saves a JSON file under the
 * application data path, then through CapabilityUsagePersister with an in-memory store and a
 * settable clock. The other tests wrap a RecordingUsageReporter in one decorator each and compare
 * its recorded call names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ninject;
using Xunit;
using ZalriLio.Notifications;
using ZalriLio.Notifications.Usage;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SqlPrompt.Core.IO.ApplicationData;
using ZalriLio.SQLPrompt.UsageReporting.UsageData;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry;
using static ZalriLio.SQLPrompt.UsageReporting.Tests.TestEnvironment;
using ReportingService = ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting.UsageReportingService;
using UsageDataService = ZalriLio.SQLPrompt.UsageReporting.UsageData.UsageReportingService;

namespace ZalriLio.SQLPrompt.UsageReporting.Tests
{
    /// <summary>
    /// Both reporter chains, from their services to the session file and the stand-in,
    /// and capability usage through the Ninject module; then the reporters' own rules.
    /// </summary>
    public sealed class UsageReportingTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the shared environment setup from
        /// TestEnvironment runs before every test here.
        /// </summary>
        public UsageReportingTests()
        {
            Ensure();
        }

        [Fact]
        public void ReportingService_SendsProductFeatureTelemetryAndLicence_ToTheSession_AndNotifiesTheHub()
        {
            // Set before the reporter is taken. The feature line below is expected to carry
            // "VisualStudio" as its hostEnvironment payload value.
            FeatureUsageEventTypeFactory.SetHostEnvironment(HostEnvironment.VisualStudio);
            var reporter = ReportingService.GetUsageReporter();
            // The marker ties each assertion to this test's own events, since the session file and
            // hub are searched by content.
            var marker = NewName();

            reporter.ReportProductUsage(ProductUsageEventType.TabHistoryUsed);
            reporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.ActiveFormattingStyleChanged(marker));
            reporter.ReportTelemetry(TelemetryEventType.SingleCandidateCompletedFromList(AzureDataStudioInfoPayload.Installed(marker)));
            reporter.ReportLicenseInfo(new Dictionary<string, object> { { "email", marker } }, new Dictionary<string, object> { { "edition", "trial" } });
            Assert.True(reporter.CanSendProductReports());
            // The id read from the reporter must match the userId field written on the product
            // line.
            var userId = reporter.GetUserPfurId();
            // The session file is only read after Flush, so events are checked after they have
            // been written out.
            ReportingService.Flush();

            var lines = UsageLines();
            Assert.Contains(lines, l => Is(l, "product", "tab.history.used") && (string)l["userId"] == userId);
            Assert.Contains(lines, l => Is(l, "feature", "formatting.activestyle.changed") && (string)l["payload"]["style"] == marker
                                        && (string)l["payload"]["hostEnvironment"] == "VisualStudio");
            Assert.Contains(lines, l => Is(l, "telemetry", "candidatecompleted.fromlist") && (string)l["payload"]["version"] == marker);
            Assert.Contains(lines, l => (string)l["kind"] == "license" && (string)l["identifiable"]["email"] == marker
                                        && (string)l["nonIdentifiable"]["edition"] == "trial");
            // Nothing in this test reports environment.info. The chain is expected to add that
            // feature line itself.
            Assert.Contains(lines, l => Is(l, "feature", "environment.info"));

            // Only product and feature events are checked on the hub. The feature payload arrives
            // there with the style as a string.
            var notified = Hub.UsageEvents;
            Assert.Contains(notified, e => e.Type == UsageEventType.ProductUsage && e.Name == "tab.history.used");
            Assert.Contains(notified, e => e.Type == UsageEventType.FeatureUsage && e.Name == "formatting.activestyle.changed" && e.Payload["style"] == marker);
        }

        [Fact]
        public void UsageDataService_SendsProductEventsToSessionAndAppInsights_AndPayloadItemsWithTheHostEnvironment()
        {
            var reporter = UsageDataService.GetUsageReporter();
            var marker = NewName();

            // ForTests produces the product event named "testing", which is looked for in App
            // Insights and in the session file below.
            reporter.ReportProductUsage(ProductUsageEventType.ForTests());
            reporter.ReportFeatureUsage(marker, new PayloadItem("count", 3));

            // Single requires exactly one App Insights event with the marker name. The payload
            // item 3 is sent as the string "3", and the host environment is added even though it
            // is not set before this point in the test.
            var properties = AppInsightsEvents(marker).Single();
            Assert.Equal("3", (string)properties["count"]);
            Assert.Equal("SqlServerManagementStudio", (string)properties["hostEnvironment"]);
            Assert.NotEmpty(AppInsightsEvents("testing"));
            Assert.NotEmpty(AppInsightsEvents("environment.info"));
            // App Insights events are checked before Flush, but session lines only after it.
            UsageDataService.Flush();
            Assert.Contains(UsageLines(), l => Is(l, "product", "testing"));
            Assert.Contains(Hub.UsageEvents, e => e.Type == UsageEventType.FeatureUsage && e.Name == marker && e.Payload["count"] == "3");

            // Setting the host environment to the value already in effect succeeds, while
            // switching to a different one throws.
            UsageDataService.SetHostEnvironment(HostEnvironment.SqlServerManagementStudio);
            Assert.Throws<InvalidOperationException>(() => UsageDataService.SetHostEnvironment(HostEnvironment.VisualStudio));
        }

        [Fact]
        public void CapabilityUsage_IsRecordedOnlyAfterOnboarding_KeepsTheFirstUse_IsSavedAndReported()
        {
            // The persister created by the module writes to this file, which the test reads
            // directly.
            var filePath = Path.Combine(new ApplicationDataPath().Path, "CapabilityUsages.json");
            using (var kernel = NewKernel())
            {
                var persister = kernel.Get<ICapabilityUsagePersister>();
                // Formatting is recorded before Onboarding, and the key list checked below shows
                // it is not saved.
                persister.RecordUsage(Capability.Formatting);
                persister.RecordUsage(Capability.Onboarding);
                persister.RecordUsage(Capability.TabHistory);
                // Snapshot after the first TabHistory use. Recording it again must leave the file
                // byte-for-byte unchanged, so the first use is kept.
                var saved = File.ReadAllText(filePath);
                persister.RecordUsage(Capability.TabHistory);

                Assert.Equal(saved, File.ReadAllText(filePath));
                Assert.Equal(new[] { "onboarding", "tabhistory" }, JObject.Parse(saved).Properties().Select(p => p.Name));
            }

            // A second kernel starts from the saved file alone, and both saved keys must show up
            // as properties of the single capability event.
            using (var kernel = NewKernel())
            {
                kernel.Get<ICapabilityUsagePersister>().ReportUsages(kernel.Get<IUsageReporter>());

                var properties = AppInsightsEvents("product.capability.usages").Single();
                Assert.NotNull(properties["onboarding"]);
                Assert.NotNull(properties["tabhistory"]);
            }
        }

        [Fact]
        public void ReportUsages_SendsNotUsed_OnlyWhenOnboardingIsOverThreeDaysOld_AndNothingElseWasUsed()
        {
            var reporter = new RecordingUsageReporter();
            var clock = new FixedClock { UtcNow = DateTime.UtcNow };
            // The in-memory store and FixedClock make the day arithmetic below exact.
            var persister = new CapabilityUsagePersister(new InMemoryCapabilityUsageStore(), clock);
            // With nothing recorded, ReportUsages sends nothing at all.
            persister.ReportUsages(reporter);
            Assert.Empty(reporter.Calls);

            persister.RecordUsage(Capability.Onboarding);
            // Four days after onboarding, with nothing else used, "product.notused" follows the
            // usages event.
            clock.UtcNow = clock.UtcNow.AddDays(4);
            persister.ReportUsages(reporter);
            Assert.Equal(new[] { "feature:product.capability.usages", "feature:product.notused" }, reporter.Calls);

            reporter.Calls.Clear();
            // Once any other capability is recorded, "product.notused" is no longer sent.
            persister.RecordUsage(Capability.CodeAnalysis);
            persister.ReportUsages(reporter);
            Assert.Equal(new[] { "feature:product.capability.usages" }, reporter.Calls);

            reporter.Calls.Clear();
            var recentClock = new FixedClock { UtcNow = DateTime.UtcNow };
            var recent = new CapabilityUsagePersister(new InMemoryCapabilityUsageStore(), recentClock);
            recent.RecordUsage(Capability.Onboarding);
            // Two days after onboarding is too soon, so only the usages event is sent.
            recentClock.UtcNow = recentClock.UtcNow.AddDays(2);
            recent.ReportUsages(reporter);
            Assert.Equal(new[] { "feature:product.capability.usages" }, reporter.Calls);
        }

        [Fact]
        public void RateLimits_LetAProductEventRepeatOncePerNamePerTwoHours_AndKeyPayloadItemEventsByName()
        {
            // A fixed start makes the minute offsets exact. FormattingInvoked passes at 10:00 and
            // its repeat at 11:59 is dropped. TabHistoryUsed passes because its name differs. Both
            // SettingsExported feature events pass, since this reporter only limits product
            // events. At 12:00, exactly two hours on, FormattingInvoked passes again.
            var clock = new FixedClock { UtcNow = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc) };
            var inner = new RecordingUsageReporter();
            var reporter = new ProductUsageRateLimitingUsageReporter(inner, clock, TimeSpan.FromHours(2));
            reporter.ReportProductUsage(ProductUsageEventType.FormattingInvoked);
            clock.UtcNow = clock.UtcNow.AddMinutes(119);
            reporter.ReportProductUsage(ProductUsageEventType.FormattingInvoked);
            reporter.ReportProductUsage(ProductUsageEventType.TabHistoryUsed);
            reporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.SettingsExported());
            reporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.SettingsExported());
            clock.UtcNow = clock.UtcNow.AddMinutes(1);
            reporter.ReportProductUsage(ProductUsageEventType.FormattingInvoked);
            Assert.Equal(new[] { "product:formatting.invoked", "product:tab.history.used", "feature:settings.exported", "feature:settings.exported", "product:formatting.invoked" }, inner.Calls);

            var limited = new RecordingUsageReporter();
            // The feature event "a" sent again with a payload item is still dropped, so events are
            // keyed by name alone, while "b" passes.
            var limiting = new RateLimitingUsageReporter(limited, clock, TimeSpan.FromHours(2), TimeSpan.FromHours(1), TimeSpan.Zero);
            limiting.ReportFeatureUsage("a");
            limiting.ReportFeatureUsage("a", new PayloadItem("other", 1));
            limiting.ReportFeatureUsage("b");
            Assert.Equal(new[] { "feature:a", "feature:b" }, limited.Calls);
        }

        [Fact]
        public void DoNotSendEvents_AreDroppedInBothChains()
        {
            var marker = NewName();
            // A local function, so each report gets its own dictionary.
            IDictionary<string, object> TrialPayload() => new Dictionary<string, object> { { "marker", marker } };
            ReportingService.GetUsageReporter().ReportFeatureUsage(FeatureUsageEventTypeFactory.TrialStatus(TrialPayload()));
            var reporter = UsageDataService.GetUsageReporter();
            reporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.TrialStatus(TrialPayload()));
            // An item with IgnorePayloadToken should cause the whole event to be dropped.
            reporter.ReportFeatureUsage(marker, new PayloadItem(FilteringUsageReporter.IgnorePayloadToken, null));
            // This event is sent through the same reporter and must arrive, so the empty check
            // below follows a chain that does deliver.
            reporter.ReportFeatureUsage(marker + ".sent", new PayloadItem("marker", marker));

            Assert.NotEmpty(AppInsightsEvents(marker + ".sent"));
            // Waits up to one second for events with the marker name and expects none.
            Assert.Empty(AppInsightsEvents(marker, timeoutMilliseconds: 1000));
            ReportingService.Flush();
            UsageDataService.Flush();
            // Matches the marker anywhere in a session line's text, from either chain.
            Assert.DoesNotContain(UsageLines(), l => l.ToString().Contains(marker));
        }

        [Fact]
        public void DisableTelemetryVariable_StopsEveryEvent_ButNotTheQueries()
        {
            var inner = new RecordingUsageReporter();
            // The variable is set only while the reporter is built and cleared at once, so the
            // reporter acts on the value seen at construction.
            Environment.SetEnvironmentVariable(ShouldSendUsageReporter.DisableTelemetryEnvironmentVariable, "1");
            var reporter = new ShouldSendUsageReporter(inner);
            Environment.SetEnvironmentVariable(ShouldSendUsageReporter.DisableTelemetryEnvironmentVariable, null);

            ReportEveryEvent(reporter);

            // Both queries still reach the inner reporter, which records them as "id" and
            // "consent" and answers "user" and true. None of the report calls reach it.
            Assert.Equal("user", reporter.GetUserPfurId());
            Assert.True(reporter.CanSendProductReports());
            Assert.Equal(new[] { "id", "consent" }, inner.Calls);
        }

        [Fact]
        public void ErrorHandlingUsageReporter_SwallowsAFailingInnerReporter_AndAnswersNullAndFalse()
        {
            // Throws makes every call on the inner reporter fail. Each report call must return
            // normally, and the queries fall back to null and false.
            var reporter = new ErrorHandlingUsageReporter(new RecordingUsageReporter { Throws = true });

            ReportEveryEvent(reporter);

            Assert.Null(reporter.GetUserPfurId());
            Assert.False(reporter.CanSendProductReports());
        }

        [Fact]
        public void UseDummyUsageReporter_AndDisableUsageReporting_DropWhatFollows()
        {
            var marker = NewName();

            // InFreshDomain passes the marker as the "argument" data of a separate domain and
            // returns what SwitchOffAndReport stores as "result".
            var reporters = (string)InFreshDomain(SwitchOffAndReport, marker);

            // After switching off, both services hand out a DummyUsageReporter, and neither output
            // target gets the marker.
            Assert.Equal("DummyUsageReporter DummyUsageReporter", reporters);
            Assert.Empty(AppInsightsEvents(marker, timeoutMilliseconds: 1000));
            Assert.DoesNotContain(UsageLines(), l => l.ToString().Contains(marker));
        }

        private static void SwitchOffAndReport()
        {
            var marker = (string)AppDomain.CurrentDomain.GetData("argument");
            // Each service gets a new hub, and reporters are built before switching off, so the
            // switch acts on services that already hold a reporter.
            ReportingService.SetNotificationsHub(new NotificationsHub());
            UsageDataService.SetNotificationsHub(new NotificationsHub());
            ReportingService.GetUsageReporter();
            UsageDataService.GetUsageReporter();

            ReportingService.UseDummyUsageReporter();
            UsageDataService.DisableUsageReporting();
            var reporters = new[] { ReportingService.GetUsageReporter(), UsageDataService.GetUsageReporter() };
            foreach (var reporter in reporters)
            {
                reporter.ReportFeatureUsage(marker, new PayloadItem("marker", marker));
                reporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.ActiveFormattingStyleChanged(marker));
            }
            ReportingService.Flush();
            UsageDataService.Flush();

            // The type names of the reporters handed out after switching off are joined with a
            // space and read back by the calling test.
            AppDomain.CurrentDomain.SetData("result", string.Join(" ", reporters.Select(r => r.GetType().Name)));
        }

        /// <summary>
        /// Calls each report method once with small inputs, so the decorator tests can check that
        /// every kind of event is dropped or swallowed.
        /// </summary>
        private static void ReportEveryEvent(IUsageReporter reporter)
        {
            reporter.ReportProductUsage(ProductUsageEventType.FormattingInvoked);
            reporter.ReportFeatureUsage(FeatureUsageEventTypeFactory.SettingsExported());
            reporter.ReportFeatureUsage("event", new PayloadItem("name", "value"));
            reporter.ReportTelemetry(TelemetryEventType.SingleCandidateCompletedFromList(AzureDataStudioInfoPayload.NotInstalled()));
            reporter.ReportLicenseInfo(new Dictionary<string, object>(), new Dictionary<string, object>());
        }

        /// <summary>
        /// Matches a session-file JSON line by its "kind" and "name" fields.
        /// </summary>
        private static bool Is(JObject line, string kind, string name)
            => (string)line["kind"] == kind && (string)line["name"] == name;

        /// <summary>
        /// Builds the module with real bindings for the application data path and the date-time
        /// provider, so the persister reads and writes the file checked in the capability test.
        /// </summary>
        private static StandardKernel NewKernel()
        {
            var kernel = new StandardKernel(new UsageReportingModule());
            kernel.Bind<IApplicationDataPath>().To<ApplicationDataPath>();
            kernel.Bind<IDateTimeProvider>().To<StandardDateTimeProvider>();
            return kernel;
        }
    }
}
