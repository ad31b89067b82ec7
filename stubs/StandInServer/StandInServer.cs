// Stand-in server for the error report service and Application Insights, on 127.0.0.1 only.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace ZalriLio.StandInServer
{
    /// <summary>
    /// Answers POSTs and appends each one to the output file as a JSON line: path, status and body
    /// (gunzipped when it came gzip). An error report (a path ending in /entries) whose body is
    /// over SizeLimit bytes gets HTTP 413 and is written down with that status.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const int DefaultSizeLimit = 128 * 1024;

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _outputPath;
        private readonly object _outputLock = new object();

        public StandInServer(int port, string outputPath)
        {
            _outputPath = outputPath;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int SizeLimit { get; set; } = DefaultSizeLimit;

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "Stand-in server" }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            var isErrorReport = request.Url.AbsolutePath.EndsWith("/entries", StringComparison.Ordinal);
            // In this stub any POST on any path gets 200 unless it is an error report over
            // SizeLimit, and no API key is checked, whereas the real Raygun service rejects a
            // request with a missing or wrong key.
            var status = request.HttpMethod != "POST" ? 405
                : isErrorReport && body.Length > SizeLimit ? 413
                : 200;

            if (request.HttpMethod == "POST")
                Write(request.Url.AbsolutePath, status, Decode(body, request.Headers["Content-Encoding"]));

            context.Response.StatusCode = status;
            var answer = Encoding.UTF8.GetBytes(status == 200 ? "{}" : "{\"error\":" + status + "}");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private static string Decode(byte[] body, string contentEncoding)
        {
            if (!string.Equals(contentEncoding, "gzip", StringComparison.OrdinalIgnoreCase))
                return Encoding.UTF8.GetString(body);

            using (var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private void Write(string path, int status, string body)
        {
            var line = JsonConvert.SerializeObject(new { path, status, body });
            lock (_outputLock)
                File.AppendAllText(_outputPath, line + Environment.NewLine);
        }
    }
}
