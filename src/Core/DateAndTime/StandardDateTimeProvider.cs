using System;

namespace ZalriLio.SqlPrompt.Core.DateAndTime
{
    /// <summary>
    /// The system clock.
    /// </summary>
    public sealed class StandardDateTimeProvider : IDateTimeProvider
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
