using System;

namespace ZalriLio.SqlPrompt.Core.DateAndTime
{
    public static class Duration
    {
        /// <summary>
        /// Hours, minutes and seconds, for example "26:03:09", with ".045" after it when
        /// milliseconds are included.
        /// </summary>
        public static string GetDurationHms(TimeSpan duration, bool includeMilliseconds)
        {
            var hms = $"{(int)duration.TotalHours:00}:{duration.Minutes:00}:{duration.Seconds:00}";
            return includeMilliseconds ? $"{hms}.{duration.Milliseconds:000}" : hms;
        }
    }
}
