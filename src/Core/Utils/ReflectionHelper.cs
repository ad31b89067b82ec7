using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace ZalriLio.SqlPrompt.Core.Utils
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// One line per assembly loaded in this app domain, as Name|Location|ProductVersion; a
        /// part left out, or not known (a dynamic assembly has no file), stays empty.
        /// </summary>
        public static string GetLoadedAssembliesInfoString(bool includeLocation, bool includeProductVersion)
        {
            return string.Join(Environment.NewLine, AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => GetAssemblyInfoString(assembly, includeLocation, includeProductVersion)));
        }

        private static string GetAssemblyInfoString(Assembly assembly, bool includeLocation, bool includeProductVersion)
        {
            var location = assembly.IsDynamic ? string.Empty : assembly.Location;
            var productVersion = includeProductVersion && !string.IsNullOrEmpty(location)
                ? FileVersionInfo.GetVersionInfo(location).ProductVersion
                : string.Empty;

            return $"{assembly.GetName().Name}|{(includeLocation ? location : string.Empty)}|{productVersion}";
        }
    }
}
