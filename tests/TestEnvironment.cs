using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalriLio.Notifications;
using ZalriLio.SqlPrompt.Core.IO.ApplicationData;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalriLio.SQLPrompt.UsageReporting.Tests
{
    /// <summary>
    /// What the add-in sets up once per process, before anything reports: the stand-in server
    /// and the settings pointing at it, consent, a log file, user data in a folder of this run,
    /// and a notifications hub for both services.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "usage-reporting-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string OutputFile = Path.Combine(Folder, "standin-output.jsonl");
        public static readonly string UsageFile = Path.Combine(Folder, "usage.jsonl");
        public static readonly NotificationsHub Hub = new NotificationsHub();
        public static readonly StandInServer.StandInServer Server;
        public static readonly ILog Log = LogManager.GetLogger(typeof(TestEnvironment));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));

            var port = FreePort();
            Server = new StandInServer.StandInServer(port, OutputFile);
            Server.Start();
            Environment.SetEnvironmentVariable("ZALRILIO_RAYGUN_ENDPOINT", $"http://127.0.0.1:{port}/raygun/v1/entries");
            Environment.SetEnvironmentVariable("ZALRILIO_APPINSIGHTS_ENDPOINT", $"http://127.0.0.1:{port}/appinsights/v2/track");
            Environment.SetEnvironmentVariable("RGDOMAIN", "1");
            Environment.SetEnvironmentVariable("ZALRILIO_USAGE_CONSENT", "1");
            Environment.SetEnvironmentVariable("ZALRILIO_USAGE_FILE", UsageFile);

            var logFile = new FileAppender { File = Path.Combine(Folder, "test.log"), Layout = new PatternLayout("%message%newline") };
            logFile.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), logFile);

            new ApplicationDataPath();
            UsageData.Reporting.UsageReportingService.SetNotificationsHub(Hub);
            UsageData.UsageReportingService.SetNotificationsHub(Hub);
            UsageData.UsageReportingService.SetHostEnvironment(HostEnvironment.SqlServerManagementStudio);
        }

        public static void Ensure()
        {
        }

        public static string NewName() => "test-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// The error reports that arrived whose exception mentions the text, waiting until
        /// there are at least count of them.
        /// </summary>
        public static List<(int Status, JObject Report)> ErrorReports(string messagePart, int count = 1, int timeoutMilliseconds = 20000)
        {
            return WaitFor(() => Requests("/entries")
                .Select(r => (r.Status, Report: JObject.Parse(r.Body)))
                .Where(r => r.Report["Details"]["Error"].ToString().Contains(messagePart))
                .ToList(), count, timeoutMilliseconds);
        }

        /// <summary>
        /// The Application Insights events of that name that arrived, with their properties.
        /// </summary>
        public static List<JObject> AppInsightsEvents(string eventName, int count = 1, int timeoutMilliseconds = 20000)
        {
            return WaitFor(() => Requests("/track")
                .SelectMany(r => r.Body.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(JObject.Parse)
                .Where(item => (string)item.SelectToken("data.baseData.name") == eventName)
                .Select(item => (JObject)item.SelectToken("data.baseData.properties"))
                .ToList(), count, timeoutMilliseconds);
        }

        /// <summary>
        /// The usage session's file, after Flush, one JSON object a line.
        /// </summary>
        public static List<JObject> UsageLines()
        {
            return File.Exists(UsageFile) ? File.ReadAllLines(UsageFile).Select(JObject.Parse).ToList() : new List<JObject>();
        }

        /// <summary>
        /// Runs the callback in a new app domain, where every static of the library starts afresh;
        /// it finds the argument under "argument" and leaves its answer under "result". Without
        /// consent, the consent setting is unset for the while.
        /// </summary>
        public static object InFreshDomain(CrossAppDomainDelegate callback, string argument, bool consent = true)
        {
            var domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                if (!consent)
                    Environment.SetEnvironmentVariable("ZALRILIO_USAGE_CONSENT", null);
                domain.SetData("argument", argument);
                domain.DoCallBack(callback);
                return domain.GetData("result");
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZALRILIO_USAGE_CONSENT", "1");
                AppDomain.Unload(domain);
            }
        }

        private static IEnumerable<(string Path, int Status, string Body)> Requests(string pathEnd)
        {
            if (!File.Exists(OutputFile))
                return Enumerable.Empty<(string, int, string)>();

            string[] lines;
            using (var stream = new FileStream(OutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                // A line still being written is left for the next look.
                var text = reader.ReadToEnd();
                lines = text.Substring(0, text.LastIndexOf('\n') + 1).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            return lines.Select(JObject.Parse)
                .Select(line => ((string)line["path"], (int)line["status"], (string)line["body"]))
                .Where(request => request.Item1.EndsWith(pathEnd));
        }

        private static List<T> WaitFor<T>(Func<List<T>> query, int count, int timeoutMilliseconds)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            var found = query();
            while (found.Count < count && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
                found = query();
            }

            return found;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
