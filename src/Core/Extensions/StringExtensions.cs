/*
 * Removes every character that char.IsWhiteSpace matches, tabs and line breaks included; empty
 * text stays empty.
 */
using System.Linq;

namespace ZalriLio.SqlPrompt.Core.Extensions
{
    public static class StringExtensions
    {
        public static string RemoveAllWhitespace(this string text)
        {
            return new string(text.Where(character => !char.IsWhiteSpace(character)).ToArray());
        }
    }
}
