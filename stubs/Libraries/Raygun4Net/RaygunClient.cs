// Stand-in for the Raygun4Net client library (Mindscape.Raygun4Net), which no registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Mindscape.Raygun4Net.Messages;
using Newtonsoft.Json;

namespace Mindscape.Raygun4Net
{
    /// <summary>
    /// Builds an error report from an exception and POSTs it as JSON to RaygunSettings.ApiEndpoint.
    /// </summary>
    public class RaygunClient
    {
        private readonly string _apiKey;

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Kept for the callers; a desktop report carries no HTTP request data to leave out.
        /// </summary>
        public bool IsRawDataIgnored { get; set; }

        /// <summary>
        /// Raised first, so a handler can set the grouping key and add custom data.
        /// </summary>
        public event EventHandler<RaygunCustomGroupingKeyEventArgs> CustomGroupingKey;

        /// <summary>
        /// Raised after CustomGroupingKey, just before the message is sent.
        /// </summary>
        public event EventHandler<RaygunSendingMessageEventArgs> SendingMessage;

        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData, RaygunIdentifierMessage user)
        {
            var message = new RaygunMessage
            {
                OccurredOn = DateTime.UtcNow,
                Details = new RaygunMessageDetails
                {
                    MachineName = Environment.MachineName,
                    Version = ApplicationVersion,
                    Error = RaygunErrorMessage.From(exception),
                    Tags = tags,
                    UserCustomData = userCustomData,
                    User = user
                }
            };

            var groupingKeyEventArgs = new RaygunCustomGroupingKeyEventArgs(exception, message);
            CustomGroupingKey?.Invoke(this, groupingKeyEventArgs);
            message.Details.GroupingKey = groupingKeyEventArgs.CustomGroupingKey;

            SendingMessage?.Invoke(this, new RaygunSendingMessageEventArgs(message));

            try
            {
                Post(message);
            }
            catch (Exception) when (!RaygunSettings.Settings.ThrowOnError)
            {
            }
        }

        [Obsolete("Pass the custom data and the user as well.")]
        public void Send(Exception exception, IList<string> tags)
        {
            Send(exception, tags, null, null);
        }

        /// <summary>
        /// An HTTP error status reaches the caller as a WebException with status ProtocolError and
        /// its HttpWebResponse.
        /// </summary>
        private void Post(RaygunMessage message)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            var request = (HttpWebRequest)WebRequest.Create(RaygunSettings.Settings.ApiEndpoint);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["X-ApiKey"] = _apiKey;
            request.ContentLength = body.Length;

            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            using (request.GetResponse())
            {
            }
        }
    }
}
