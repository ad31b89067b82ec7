/*
 * The outermost decorator in the reporter chain. Every call to the wrapped reporter is inside a
 * catch-all, so a failure in any inner layer never reaches the caller. Failures are logged as
 * warnings tagged with the member that failed. The queries then fall back to null or false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZalriLio.SqlPrompt.Logging;

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
	internal sealed partial class ErrorHandlingUsageReporter : IUsageReporter
	{
		private readonly IUsageReporter _usageReporter;

		private static readonly ILog _log = LogService.GetLogger();

		public ErrorHandlingUsageReporter(IUsageReporter usageReporter)
		{
			_usageReporter = usageReporter;
		}

		public void ReportProductUsage(ProductUsageEventType productUsageEventType)
		{
			try
			{
				_usageReporter.ReportProductUsage(productUsageEventType);
			}
			catch (Exception exception)
			{
				HandleError(exception);
			}
		}

		public void ReportFeatureUsage(string eventName, params PayloadItem[] payload)
		{
			try
			{
				_usageReporter.ReportFeatureUsage(eventName, payload);
			}
			catch (Exception exception)
			{
				HandleError(exception);
			}
		}

		public void ReportLicenseInfo(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
		{
			try
			{
				_usageReporter.ReportLicenseInfo(identifiableInformation, nonIdentifiableInformation);
			}
			catch (Exception exception)
			{
				HandleError(exception);
			}
		}

		public string GetUserPfurId()
		{
			try
			{
				return _usageReporter.GetUserPfurId();
			}
			catch (Exception exception)
			{
				HandleError(exception);
				// After a failure, callers get null instead of an id and must handle it.
				return null;
			}
		}

		public bool CanSendProductReports()
		{
			try
			{
				return _usageReporter.CanSendProductReports();
			}
			catch (Exception exception)
			{
				HandleError(exception);
				// A failure reads as "may not send", the cautious answer.
				return false;
			}
		}

		/// <summary>
		/// CallerMemberName fills memberName with the calling method, for example
		/// "ReportFeatureUsage", so the warning shows which call failed; "unknown" is only a
		/// fallback.
		/// </summary>
		private void HandleError(Exception exception, [CallerMemberName] string memberName = "unknown")
		{
			_log.Warn(exception, $"Error during usage reporting ({memberName})");
		}
	}
}
