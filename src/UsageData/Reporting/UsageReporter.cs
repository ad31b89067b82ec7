using System.Collections.Generic;
using System.Linq;
using Microsoft.ApplicationInsights;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.Usage.Client;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	/// <summary>
	/// Innermost reporter. Product events go to both the usage session and Application Insights,
	/// feature events by name only to Application Insights, and license info, like the typed
	/// feature and telemetry events of the other part, only to the session.
	/// </summary>
	internal sealed partial class UsageReporter : IUsageReporter
	{
		private readonly TelemetryClient _appInsightsClient;
		private readonly IUsageSession _usageSession;
		private readonly IUserIdProvider _userIdProvider;
		private readonly bool _isProductUsageEnabled;
		private readonly HostEnvironment _hostEnvironment;

		public UsageReporter(
			TelemetryClient appInsightsClient,
			IUsageSession usageSession,
			IUserIdProvider userIdProvider,
			bool isProductUsageEnabled,
			HostEnvironment hostEnvironment)
		{
			_appInsightsClient = appInsightsClient;
			_usageSession = usageSession;
			_userIdProvider = userIdProvider;
			_isProductUsageEnabled = isProductUsageEnabled;
			_hostEnvironment = hostEnvironment;
		}

		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
			_usageSession.ReportProductUsage(productUsageEventType.EventType);
			_appInsightsClient.TrackEvent(productUsageEventType.EventType);
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
			// Throws on a null payload, on duplicate names, or on an item named "hostEnvironment",
			// because Add rejects an existing key.
			var properties = payload.ToDictionary(p => p.Name, p => p.Value?.ToString());			
			properties.Add("hostEnvironment", _hostEnvironment.ToString());
			_appInsightsClient.TrackEvent(eventName, properties);
		}

		public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
		{
			_usageSession.ReportLicenseInformation(identifiableInformation, nonIdentifiableInformation);
		}

		public string GetUserPfurId()
			=> _userIdProvider.NonIdentifyingUserId;

		/// <summary>
		/// This is the session factory's setting, fixed at construction. The opt-out variable does
		/// not change it.
		/// </summary>
		public bool CanSendProductReports()
			=> _isProductUsageEnabled;
	}
}
