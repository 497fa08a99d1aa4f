// Members of newer .NET that the program calls and that neither net48 nor the Polyfill package
// holds. They sit in the global namespace, so every file reaches them.

internal enum HighDpiMode { PerMonitorV2 }

internal static class FrameworkCompatibility
{
    extension(Application)
    {
        /// <summary>Mono's Windows Forms has no per-process DPI awareness to set, so the mode is not
        /// taken, which .NET reports with false.</summary>
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }

    extension(FolderBrowserDialog dialog)
    {
        /// <summary>Mono's dialog shows Description inside its window either way and has no title to
        /// give it.</summary>
        public bool UseDescriptionForTitle { get => false; set { } }
    }

    extension(Path)
    {
        /// <summary>True for a path that names its root in full: "/…" on Unix, "C:\…" or "\\…" on
        /// Windows.</summary>
        public static bool IsPathFullyQualified(string path) => Path.DirectorySeparatorChar == '/'
            ? path.StartsWith("/", StringComparison.Ordinal)
            : path.Length > 2 && path[1] == ':' && (path[2] == '\\' || path[2] == '/') || path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal);
    }
}
