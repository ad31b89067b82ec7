// Stand-in for the maker's usage client library (ZalriLio.Usage.Client), which no registry serves.
using System;
using System.Collections.Generic;

namespace ZalriLio.Usage.Client
{
    public interface IUsageSession
    {
        void ReportProductUsage(string eventType, object payload = null);
        void ReportFeatureUsage(string eventType, object payload);
        void ReportTelemetry(string eventType, object payload);
        void ReportLicenseInformation(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation);
    }

    /// <summary>
    /// Disposing the session writes out the events it holds.
    /// </summary>
    public interface IDisposableUsageSession : IUsageSession, IDisposable
    {
    }

    public interface IUserIdProvider
    {
        string NonIdentifyingUserId { get; }
    }
}
