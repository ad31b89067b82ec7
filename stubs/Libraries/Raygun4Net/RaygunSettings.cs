// Stand-in for the Raygun4Net client library (Mindscape.Raygun4Net), which no registry serves.
using System;

namespace Mindscape.Raygun4Net
{
    /// <summary>
    /// Settings shared by every client in the process.
    /// </summary>
    public sealed class RaygunSettings
    {
        public static RaygunSettings Settings { get; } = new RaygunSettings();

        public Uri ApiEndpoint { get; set; }

        /// <summary>
        /// When false, a failed send is swallowed; when true it reaches the caller.
        /// </summary>
        public bool ThrowOnError { get; set; }
    }
}
