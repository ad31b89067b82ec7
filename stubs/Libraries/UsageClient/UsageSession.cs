// Stand-in for the maker's usage client library (ZalriLio.Usage.Client), which no registry serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZalriLio.Usage.Client
{
    /// <summary>
    /// Keeps the events it is given and, when disposed, appends them to its file as JSON lines.
    /// Events given after that are kept for the next disposal.
    /// </summary>
    internal sealed class UsageSession : IDisposableUsageSession
    {
        private readonly string _filePath;
        private readonly IUserIdProvider _userIdProvider;
        private readonly TimeSpan _disposalTimeOut;
        private readonly DefaultUsageLogger _logger;
        private readonly List<object> _events = new List<object>();

        public UsageSession(string filePath, IUserIdProvider userIdProvider, TimeSpan disposalTimeOut, DefaultUsageLogger logger)
        {
            _filePath = filePath;
            _userIdProvider = userIdProvider;
            _disposalTimeOut = disposalTimeOut;
            _logger = logger;
        }

        public void ReportProductUsage(string eventType, object payload = null) => Keep("product", eventType, payload);

        public void ReportFeatureUsage(string eventType, object payload) => Keep("feature", eventType, payload);

        public void ReportTelemetry(string eventType, object payload) => Keep("telemetry", eventType, payload);

        public void ReportLicenseInformation(IDictionary<string, object> identifiableInformation, IDictionary<string, object> nonIdentifiableInformation)
        {
            Keep(new
            {
                kind = "license",
                identifiable = identifiableInformation,
                nonIdentifiable = nonIdentifiableInformation,
                userId = _userIdProvider.NonIdentifyingUserId,
                time = DateTime.UtcNow
            });
        }

        public void Dispose()
        {
            string[] lines;
            lock (_events)
            {
                lines = _events.Select(e => JsonConvert.SerializeObject(e)).ToArray();
                _events.Clear();
            }

            var write = Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
                File.AppendAllLines(_filePath, lines);
            });
            try
            {
                if (write.Wait(_disposalTimeOut))
                    _logger.Log($"{lines.Length} usage events written to {_filePath}");
                else
                    _logger.Log($"Usage events not written to {_filePath} within {_disposalTimeOut}");
            }
            catch (AggregateException exception)
            {
                _logger.LogError($"Usage events could not be written to {_filePath}", exception.InnerException);
            }
        }

        private void Keep(string kind, string name, object payload)
        {
            Keep(new { kind, name, payload, userId = _userIdProvider.NonIdentifyingUserId, time = DateTime.UtcNow });
        }

        private void Keep(object usageEvent)
        {
            lock (_events)
                _events.Add(usageEvent);
        }
    }
}
