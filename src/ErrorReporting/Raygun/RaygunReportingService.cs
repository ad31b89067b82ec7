/*
 * Sends crash reports to Raygun through one shared client, which is set up once with the endpoint,
 * the application version and two event handlers. SendToRaygun adds tags and user identity. When
 * the service rejects a message as too large, it redacts bulky fields and retries before falling
 * back to a minimal report. SendToRaygunWithRateLimit remembers up to 100 recent exceptions under
 * a lock and skips repeats. The handlers give each message a grouping key and a size estimate, and
 * they hash the machine name unless the UserUtils check marks an internal user.
 */
using log4net;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Messages;
using Newtonsoft.Json;
using ZalriLio.SqlPrompt.Core.IO;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Core.Utils;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun
{
    internal static class RaygunReportingService
    {
        private static readonly ILog s_Log = LogService.GetLogger(typeof(RaygunReportingService));

        /// <summary>
        /// Holds at most 100 exceptions already sent by the rate-limited path, oldest first; it is
        /// read and changed only under s_QueueMutex.
        /// </summary>
        private static readonly Queue<Exception> s_PreviouslySeenAsYouTypeExceptions = new Queue<Exception>();
        private static readonly object s_QueueMutex = new object();

        /// <summary>
        /// Created once by the static initializer, so the endpoint settings are applied a single
        /// time.
        /// </summary>
        private static readonly RaygunClient s_Client = CreateRaygunClient();

        private static RaygunClient CreateRaygunClient()
        {
            var environment = UserUtils.IsZalrilio ? "dev" : "production";
            // An environment variable, when set, overrides the built-in endpoint; otherwise the
            // UserUtils check picks the dev or production path.
            var endpoint = Environment.GetEnvironmentVariable("ZALRILIO_RAYGUN_ENDPOINT") ?? $"https://raygun.example/sqlprompt/{environment}/v1/entries";

            RaygunSettings.Settings.ApiEndpoint = new Uri(endpoint);
            // Makes send failures throw, so the catch below and the callers' fallbacks get to
            // handle them.
            RaygunSettings.Settings.ThrowOnError = true;

            var raygunClient = new RaygunClient("0");
            raygunClient.ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            raygunClient.IsRawDataIgnored = true;

            raygunClient.CustomGroupingKey += OnCustomGroupingKey;
            raygunClient.SendingMessage += OnBeforeMessageSent;

            return raygunClient;
        }

        /// <summary>
        /// Example: a 413 reply redacts the loaded-assemblies entry and resends. A second 413
        /// redacts the log lines and resends, and a third goes to the fallback. Any other protocol
        /// error goes straight to the fallback. Other WebException statuses are caught with no
        /// further step, and non-web exceptions reach the caller.
        /// </summary>
        internal static void SendToRaygun(Exception exception, IDictionary userCustomData, UserInfo userInfo, bool shownToUser, bool doRateLimit)
        {
            var tags = RaygunExceptionTagsProvider.GetRaygunTags(exception, userCustomData, userInfo, shownToUser, doRateLimit);
            var user = userInfo.MapToRaygunIdentifierMessage();

            try
            {
                s_Client.Send(exception, tags, userCustomData, user);
            }
            catch (WebException webException)
            {
                if (webException.Status == WebExceptionStatus.ProtocolError)
                {
                    var errorResponse = (HttpWebResponse)webException.Response;
                    s_Log.Error($"Failed to send Raygun error message. Status:  {errorResponse.StatusCode} ({errorResponse.StatusDescription})");

                    if (errorResponse.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                    {
                        // The redaction text doubles as a marker that the field has already been
                        // cut, which limits the retries to one per field.
                        if (userCustomData[RaygunConsts.LoadedAssembliesField].ToString() != "Redacted: too large for Raygun")
                        {
                            userCustomData[RaygunConsts.LoadedAssembliesField] = "Redacted: too large for Raygun";
                            SendToRaygun(exception, userCustomData, userInfo, shownToUser, doRateLimit);
                            return;
                        }

                        if (userCustomData[RaygunConsts.LastXLogLinesField].ToString() != "Redacted: too large for Raygun")
                        {
                            userCustomData[RaygunConsts.LastXLogLinesField] = "Redacted: too large for Raygun";
                            SendToRaygun(exception, userCustomData, userInfo, shownToUser, doRateLimit);
                            return;
                        }
                    }

                    ReportExceptionFallback(exception);
                }
            }

            s_Log.Info($"Exception report ('{exception.Message}') processed.");
        }

        /// <summary>
        /// The send runs inside the lock, so concurrent reports wait, and repeats are judged by
        /// RaygunExceptionComparer. Example: with 100 exceptions remembered and a new one sent, the
        /// oldest is dropped and the new one added, leaving 100. If the send throws, the exception
        /// is not remembered.
        /// </summary>
        internal static void SendToRaygunWithRateLimit(Exception exception, IDictionary userCustomData, UserInfo userInfo)
        {
            lock (s_QueueMutex)
            {
                if (s_PreviouslySeenAsYouTypeExceptions.Contains(exception, new RaygunExceptionComparer()))
                    return;

                SendToRaygun(exception, userCustomData, userInfo, shownToUser: false, doRateLimit: true);

                s_Log.Error("Exception reported to Zalrilio in background (no UI dialog)", exception);

                if (s_PreviouslySeenAsYouTypeExceptions.Count >= 100)
                    s_PreviouslySeenAsYouTypeExceptions.Dequeue();

                s_PreviouslySeenAsYouTypeExceptions.Enqueue(exception);
            }
        }

        /// <summary>
        /// Sends only the exception and one failure tag, without the custom data, tags provider or
        /// user identity that SendToRaygun uses.
        /// </summary>
        internal static void ReportExceptionFallback(Exception exception)
        {
            var tags = new List<string> { RaygunConsts.ExceptionReportingFailField };

            #pragma warning disable CS0618
            s_Client.Send(exception, tags);
            #pragma warning restore CS0618
        }

        private static string CalculateMessagePayloadSize(RaygunMessage message)
        {
            // Counts the characters of the JSON text rather than encoded bytes, so the result is
            // an estimate.
            var sizeBytes = JsonConvert.SerializeObject(message).Length;
            var payloadSize = FileUtils.FormatFileSize(sizeBytes, RaygunConsts.SizeFloatingPrecision);

            s_Log.Debug($"Generated exception report with size {payloadSize}.");

            return payloadSize;
        }

        /// <summary>
        /// On failure, the key becomes the failure message, so reports whose key generation fails
        /// the same way group together. A failure to record that key is only logged.
        /// </summary>
        private static void OnCustomGroupingKey(object sender, RaygunCustomGroupingKeyEventArgs eventArgs)
        {
            try
            {
                eventArgs.CustomGroupingKey = RaygunGroupingKeyProvider.CreateGroupingKey(eventArgs.Exception, RaygunGroupingKeyProvider.DefaultCharacterLimit);

                CreateGroupingKeyCustomTag(eventArgs.Message.Details, eventArgs.CustomGroupingKey);
            }
            catch (Exception ex)
            {
                var groupingKey = $"Failed to generate custom exception grouping key: {ex.Message}.";
                s_Log.Error($"{groupingKey}{Environment.NewLine}Using default!");

                eventArgs.CustomGroupingKey = groupingKey;

                try
                {
                    CreateGroupingKeyCustomTag(eventArgs.Message.Details, groupingKey);
                }
                catch (Exception rethrow)
                {
                    s_Log.Error($"Failed to create exception grouping key error tag: {rethrow.Message}!");
                }
            }
        }

        /// <summary>
        /// With no custom data yet, this creates the dictionary holding the key under
        /// CustomGroupingKeyField. Otherwise it adds the key under GroupingKeyField unless that
        /// entry already exists.
        /// </summary>
        private static void CreateGroupingKeyCustomTag(RaygunMessageDetails messageDetails, string groupingKey)
        {
            if (messageDetails.UserCustomData == null)
            {
                messageDetails.UserCustomData = new Dictionary<string, string>
                {
                    {RaygunConsts.CustomGroupingKeyField, groupingKey}
                };
                return;
            }

            if (messageDetails.UserCustomData.Contains(RaygunConsts.GroupingKeyField))
                return;

            messageDetails.UserCustomData.Add(RaygunConsts.GroupingKeyField, groupingKey);
        }

        private static void OnBeforeMessageSent(object sender, RaygunSendingMessageEventArgs eventArgs)
        {
            RaygunExceptionCustomDataProvider.SafeAddCustomDataField(eventArgs.Message.Details.UserCustomData,
                RaygunConsts.MessagePayloadSizeField, () => CalculateMessagePayloadSize(eventArgs.Message));

            // Internal users, as judged by the UserUtils check, keep the plain machine name; all
            // others get a hash from RaygunGroupingKeyProvider.
            if (!UserUtils.IsZalrilio)
            {
                // Personal identifiable information measure: only correct for external users.
                eventArgs.Message.Details.MachineName = RaygunGroupingKeyProvider.ComputeHash(eventArgs.Message.Details.MachineName);
            }
        }
    }
}
