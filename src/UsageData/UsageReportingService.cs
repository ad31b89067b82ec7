/*
 * Builds the reporter chain once per process under a lock and returns the same instance
 * afterwards. From inside out, the chain is UsageReporter, the opt-out switch, a two-hour product
 * event limit, DO_NOT_SEND filtering, notification routing when a hub has been set, and error
 * handling outermost. The host environment and hub are captured when the chain is built, so
 * SetHostEnvironment and SetNotificationsHub must be called before the first GetUsageReporter
 * call. Flush disposes the usage session, and DisableUsageReporting swaps in a reporter that does
 * nothing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using ZalriLio.Notifications;
using ZalriLio.Notifications.Usage;
using ZalriLio.SqlPrompt.Core.DateAndTime;
using ZalriLio.SqlPrompt.Logging;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.Usage.Client;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData
{
	public static class UsageReportingService
	{
		private static readonly object _usageLock = new object();
		private static IUsageReporter _usageReporter;
		private static IDisposableUsageSession _usageSession;
		private static NotificationsHub _notificationsHub;
		/// <summary>
		/// Can change from Unknown only once; SetHostEnvironment enforces this.
		/// </summary>
		private static HostEnvironment _hostEnvironment = HostEnvironment.Unknown;

		public static void SetNotificationsHub(NotificationsHub notificationsHub)
		{
			_notificationsHub = notificationsHub;
		}
		
		public static void SetHostEnvironment(HostEnvironment environment)
		{
			// Setting the same value again does nothing. Once a value other than Unknown is
			// stored, any different value, Unknown included, throws.
			if (_hostEnvironment == environment)
				return;

			if (_hostEnvironment != HostEnvironment.Unknown)
				throw new InvalidOperationException("Cannot re-set host environment");
			
			_hostEnvironment = environment;
		}

		/// <summary>
		/// The default of true requires a notifications hub unless running at design time, so this
		/// overload throws on first build when no hub has been set.
		/// </summary>
		public static IUsageReporter GetUsageReporter(bool calledFromWithinUiApplication = true)
		{
			return GetUsageReporterInternal(calledFromWithinUiApplication, true);
		}
		
		/// <summary>
		/// Used for the Azure Data Studio host. It skips the hub check and the environment report.
		/// It throws if another host environment was set earlier, and if the chain already exists,
		/// it is returned unchanged.
		/// </summary>
		public static IUsageReporter GetUsageReporterForAds()
		{
			SetHostEnvironment(HostEnvironment.AzureDataStudio);
			
			return GetUsageReporterInternal(false, false);
		}

		private static IUsageReporter GetUsageReporterInternal(bool requiresToolWindowService, bool reportEnvironmentInfo)
		{
			lock (_usageLock)
			{
				if (_usageReporter == null)
				{
					var isDesignTime = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
					// At design time the hub check is skipped, so the chain can be built without
					// notification routing.
					if (requiresToolWindowService && !isDesignTime && _notificationsHub == null)
						throw new InvalidOperationException("In-product notifications are enabled, but no tool window service has been set");

					var usageSessionFactory = CreateUsageSessionFactory();
					// The session is kept in a static field so that Flush can dispose it later.
					_usageSession = usageSessionFactory.StartUsageSession();
					
					IUsageReporter usageReporter = new UsageReporter(AppInsightsClient.Client, _usageSession,
						usageSessionFactory.UserIdProvider, usageSessionFactory.IsProductUsageEnabled, _hostEnvironment);
					usageReporter = new ShouldSendUsageReporter(usageReporter);
					// The rate limit applies only to product events; feature events and telemetry
					// pass through this layer unchanged.
					usageReporter = new ProductUsageRateLimitingUsageReporter(usageReporter, new StandardDateTimeProvider(), TimeSpan.FromHours(2));
					usageReporter = new FilteringUsageReporter(usageReporter);

					if (_notificationsHub != null)
					{
						var notificationProcessor = NotificationProcessorFactory.Create(_notificationsHub);
						usageReporter = new NotificationsRoutingUsageReporter(usageReporter, notificationProcessor);
					}

					// Placed outermost, so exceptions from any inner layer, notification
					// processing included, are caught and logged.
					_usageReporter = new ErrorHandlingUsageReporter(usageReporter);
					
					// Sent through the finished chain, and only when the chain is first built,
					// never on later calls.
					if (reportEnvironmentInfo)
						ReportEnvironmentInfo(_usageReporter);
				}

				return _usageReporter;
			}
		}

		private static void ReportEnvironmentInfo(IUsageReporter usageReporter)
		{
			try
			{
				// Any exception while gathering these details, for example from reading
				// MainModule, ends in the catch below.
				var fileVersionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;

				string GetEnvironmentName(FileVersionInfo fileVersionInfo)
				{
					var internalName = fileVersionInfo.InternalName.ToLower();

					// Lowercases the internal name, then renames only "devenv.exe": "devenv.exe"
					// becomes "visual studio", while "Tool.EXE" becomes "tool.exe". A null
					// InternalName throws and ends in the catch.
					return internalName != "devenv.exe" ? internalName : "visual studio";
				}

				usageReporter.ReportFeatureUsage("environment.info",
					new PayloadItem("details_obtained_successfully", true),
					new PayloadItem("environment_name", GetEnvironmentName(fileVersionInfo)),
					new PayloadItem("original_file_name", fileVersionInfo.OriginalFilename),
					new PayloadItem("file_version", fileVersionInfo.FileVersion),
					new PayloadItem("product", fileVersionInfo.ProductName),
					new PayloadItem("product_version", fileVersionInfo.ProductVersion));
			}
			catch
			{
				// Sent through the same chain, so failures here are caught by the error-handling
				// layer.
				usageReporter.ReportFeatureUsage("environment.info",
					new PayloadItem("details_obtained_successfully", false));
			}
		}

		private static UsageSessionFactory CreateUsageSessionFactory()
		{
			var log = LogService.GetLogger();
			var logger = new DefaultUsageLogger(
				message => log.Verbose(message),
				(message, exception) => log.Error(exception, message)
			);
			// Uses the version of the executing assembly, which is a different source from the
			// ProductInfo.ProductVersion that AppInsightsClient passes to its own factory.
			var appVersion = Assembly.GetExecutingAssembly().GetName().Version;

			return new UsageSessionFactory("sql-prompt", appVersion, logger) {
				DisposalTimeOut = TimeSpan.FromSeconds(3)
			};
		}

		public static void Flush()
		{
			// Does nothing before the first build, because the session is still null.
			_usageSession?.Dispose();
		}

		public static void DisableUsageReporting()
		{
			// A later GetUsageReporter returns this dummy, because the field is no longer null.
			// Reporters already handed out keep the old chain, and the session is not disposed.
			_usageReporter = new DummyUsageReporter();
		}
	}
}
