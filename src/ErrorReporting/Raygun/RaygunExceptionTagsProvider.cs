/*
 * Builds the list of string tags attached to a Raygun report, which describe how it was sent,
 * where the exception came from and what extra data is present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ZalriLio.SqlPrompt.Core.Extensions;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun
{
    internal static class RaygunExceptionTagsProvider
    {
        internal static IList<string> GetRaygunTags(Exception exception, IDictionary customData, UserInfo userInfo, bool shownToUser, bool doRateLimit)
        {
            // The first four tags are always present, and the origin tag comes from extension
            // checks on the exception.
            var raygunTags = new List<string>
            {
                "ZalrilioEndpoint", "SqlPrompt", shownToUser ? "ShownToUser" : "SentSilently", GetExceptionOriginTag(exception)
            };

            if (doRateLimit)
            {
                raygunTags.Add("RateLimited");
            }

            if (customData != null)
            {
                raygunTags.Add("CustomData");
                // The value is cast to string, so the tag is added only for a non-empty text
                // description.
                if (customData.Contains("User Description") && !string.IsNullOrEmpty((string)customData["User Description"]))
                {
                    raygunTags.Add("UserDescription");
                }
            }

            if (!string.IsNullOrEmpty(userInfo?.Email))
            {
                raygunTags.Add("UserHasEmail");
            }
            return raygunTags;
        }

        /// <summary>
        /// The CodeGuard check runs first and wins even when the prompt check would also match.
        /// </summary>
        private static string GetExceptionOriginTag(Exception exception)
        {
            if (exception.IsCodeGuardException())
            {
                return "CodeGuardException";
            }

            return !exception.IsPromptException() ? "OtherException" : "PromptException";
        }
    }
}
