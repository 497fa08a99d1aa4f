/*
 * Shows a warning box when the volume holding a temporary folder has less than 1 MiB free,
 * checking both the system temp path and TMP. An error while checking one folder is logged, and
 * checking continues with the next folder.
 */
using System.IO;
using System.Windows.Forms;

namespace LanvoLin;

internal static class StartupChecks {
    public static void WarnIfTemporaryStorageIsFull() {
        // TMP often matches GetTempPath, so duplicates are dropped case-insensitively, with or
        // without a trailing separator, and each folder is checked at most once.
        foreach (string path in new[] { Path.GetTempPath(), Environment.GetEnvironmentVariable("TMP") }.Where(path => !string.IsNullOrWhiteSpace(path)).Select(path => path!.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar).Distinct(StringComparer.OrdinalIgnoreCase)) {
            try {
                // GetFullPath resolves a relative TMP value before its root is taken; if the root
                // is empty, the folder is skipped.
                var root = Path.GetPathRoot(Path.GetFullPath(path));
                if (string.IsNullOrWhiteSpace(root)) continue;
                var volume = new DriveInfo(root);
                // 1024 * 1024 is 1,048,576 bytes, so a volume with exactly that much free space
                // raises no warning.
                if (volume.AvailableFreeSpace < 1024 * 1024) {
                    MessageBox.Show(
                        $"Im temporären Ordner '{path}' steht kein Speicherplatz mehr bereit. Die Präsentation kann dadurch unvollständig funktionieren. Bitte Speicher freigeben und LanvoLin erneut starten.\n\nDiese Fehlermeldung wurde vom Chat LanvoLin erzeugt.",
                        "LanvoLin – kein freier Speicherplatz",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            } catch (Exception exception) {
                AppLog.Write("TEMP-Prüfung fehlgeschlagen: " + path, exception);
            }
        }
    }
}
