/*
 * Holds a user identifier and an optional email, and maps them to a Raygun identifier message.
 */
using Mindscape.Raygun4Net.Messages;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting
{
    public class UserInfo
    {
        public string Id { get; }
        public string Email { get; set; }

        public UserInfo(string userIdentifier)
        {
            this.Id = userIdentifier;
        }

        /// <summary>
        /// The user is marked anonymous whenever Email is null or empty, even though Id is always
        /// sent.
        /// </summary>
        public RaygunIdentifierMessage MapToRaygunIdentifierMessage()
        {
            return new RaygunIdentifierMessage(Id)
            {
                Email = Email,
                IsAnonymous = string.IsNullOrEmpty(Email)
            };
        }
    }
}
