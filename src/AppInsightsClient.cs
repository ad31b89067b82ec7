/*
 * Builds a single Application Insights TelemetryClient for the process, created lazily the first
 * time Client is read. GetClient reads two environment variables to set up the channel, then sets
 * the client context. The context gets a user id from the usage client library, a new session id,
 * the product version and a role instance name. That instance name is a SHA-256 hash of the
 * machine name joined to the user id, so the raw machine name is not placed in the context.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using ZalriLio.SqlPrompt.Core.Utils;
using ZalriLio.Usage.Client;

namespace ZalriLio.SQLPrompt.UsageReporting
{
	internal static class AppInsightsClient
	{
		/// <summary>
		/// PublicationOnly lets racing threads each run GetClient on first access, but only the
		/// first finished client is stored and returned to everyone. An exception is not cached, so
		/// a failed build is retried on the next read.
		/// </summary>
		private static readonly Lazy<TelemetryClient> _client = new Lazy<TelemetryClient>(GetClient, LazyThreadSafetyMode.PublicationOnly);
		
		public static TelemetryClient Client => _client.Value;

		private static TelemetryClient GetClient()
		{
			const string instrumentationKey = "YOUR_INSTRUMENTATION_KEY";
			
			var telemetryConfiguration = new TelemetryConfiguration(instrumentationKey);
			
			// Developer mode is on whenever RGDOMAIN exists, whatever its value; only an unset
			// variable turns it off.
			telemetryConfiguration.TelemetryChannel.DeveloperMode = Environment.GetEnvironmentVariable("RGDOMAIN") != null;
			// ZALRILIO_APPINSIGHTS_ENDPOINT overrides the endpoint when set; otherwise the fixed
			// fallback is used.
			telemetryConfiguration.TelemetryChannel.EndpointAddress = Environment.GetEnvironmentVariable("ZALRILIO_APPINSIGHTS_ENDPOINT") ?? "https://127.0.0.1/prompt";

			var nonIdentifyingUserId = GetNonIdentifyingUserId();

			var telemetryClient = new TelemetryClient(telemetryConfiguration)
			{
				Context =
				{
					User = { Id = nonIdentifyingUserId }
				}
			};

			// A new session id is made each time the client is built; only one client built is
			// kept, so the process has one.
			telemetryClient.Context.Session.Id = Guid.NewGuid().ToString();
			telemetryClient.Context.Component.Version = ProductInfo.ProductVersionString;

			// The same hashed name fills both the cloud role instance and the internal node name,
			// so the two always match.
			var instanceName = GetHashedMachineName(nonIdentifyingUserId);
			telemetryClient.Context.Cloud.RoleInstance = instanceName;
			telemetryClient.Context.GetInternalContext().NodeName = instanceName;
			
			return telemetryClient;
		}

		private static string GetNonIdentifyingUserId()
		{
			// Both the message and error callbacks discard their input, so nothing the factory
			// logs during this lookup is kept.
			var logger = new DefaultUsageLogger(_ => { }, (_, __) => { });
			var usageSessionFactory = new UsageSessionFactory("sql-prompt", ProductInfo.ProductVersion, logger);
			return usageSessionFactory.UserIdProvider.NonIdentifyingUserId;
		}

		private static string GetHashedMachineName(string nonIdentifyingUserId)
		{
			// For machine name "PC1" and id "abc", the hashed text is "PC1_abc". Its 32-byte
			// digest becomes a 44-character base64 string.
			var textToHash = Environment.MachineName + "_" + nonIdentifyingUserId;

			using (var sha = new SHA256CryptoServiceProvider())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(textToHash)));
			}
		}
	}
}
