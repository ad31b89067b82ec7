using System.Collections.Generic;

namespace ZalriLio.SqlPrompt.Metadata.Options
{
    /// <summary>
    /// The aliases the user has assigned; only their count is reported.
    /// </summary>
    public interface IUserDefinedAliases
    {
        IEnumerable<string> ObjectNames { get; }
    }
}
