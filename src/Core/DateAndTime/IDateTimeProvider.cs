/*
 * Supplies current UTC time; StandardDateTimeProvider reads the system clock.
 */
using System;

namespace ZalriLio.SqlPrompt.Core.DateAndTime
{
    public interface IDateTimeProvider
    {
        DateTime UtcNow { get; }
    }
}
