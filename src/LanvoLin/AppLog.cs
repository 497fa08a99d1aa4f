/*
 * Appends timestamped lines to one log file under the app's data folder, serializing writers with
 * a single lock and swallowing any I/O failure.
 */
namespace LanvoLin;

internal static class AppLog {
    private static readonly object Sync = new();
    private static readonly string LogDirectory = Path.Combine(AppPaths.DataRoot, "logs");
    private static readonly string LogPath = Path.Combine(LogDirectory, "LanvoLin.log");

    public static void Write(string message, Exception? exception = null) {
        try {
            lock (Sync) {
                // Recreated on every write, so deleting the logs folder while running does not
                // stop logging.
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(LogPath, $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz} chat=LanvoLin {message}{(exception is null ? string.Empty : $" | {exception}")}{Environment.NewLine}");
            }
        } catch {
            // Logging must never impede presentation startup.
        }
    }
}
