using System;

namespace ZalriLio.SqlPrompt.Core.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The first part of the type's namespace, for example "ZalriLio".
        /// </summary>
        public static string GetNamespacePrefix(this Type type)
        {
            return type.Namespace?.Split('.')[0] ?? string.Empty;
        }
    }
}
