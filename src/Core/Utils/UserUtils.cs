using System;

namespace ZalriLio.SqlPrompt.Core.Utils
{
    /// <summary>
    /// Tells the maker's own users and build agents apart from everyone else, from the environment.
    /// </summary>
    public static class UserUtils
    {
        private const string ZalrilioDomainName = "ZALRILIO";

        public static bool IsZalrilio => string.Equals(Environment.UserDomainName, ZalrilioDomainName, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// TeamCity sets TEAMCITY_VERSION in the environment of every build it runs.
        /// </summary>
        public static bool IsOnZalrilioTeamCity => Environment.GetEnvironmentVariable("TEAMCITY_VERSION") != null;
    }
}
