/*
 * Chooses between a headless self-test, an editor self-test and the normal presenter window, based
 * on the command-line arguments. The --self-test path runs before WinForms initialization and
 * writes a sample four-slide presentation into a folder. If that fails, it writes the error to a
 * text file in that folder and sets exit code 1. Any other startup failure is logged and shown in
 * a message box.
 */
namespace LanvoLin;

internal static class Program {
    [STAThread]
    private static void Main(string[] args) {
        // This needs exactly two arguments: '--self-test out' renders into the out folder. With a
        // third argument, control falls through to normal startup instead.
        if (args.Length == 2 && args[0].Equals("--self-test", StringComparison.OrdinalIgnoreCase)) {
            try { RunComposerSelfTest(args[1]); }
            catch (Exception exception) { Directory.CreateDirectory(args[1]); File.WriteAllText(Path.Combine(args[1], "self-test-error.txt"), $"chat=LanvoLin {exception}"); Environment.ExitCode = 1; }
            return;
        }

        ApplicationConfiguration.Initialize();
        try {
            if (args.Length == 1 && args[0].Equals("--editor-self-test", StringComparison.OrdinalIgnoreCase)) {
                using var composer = new PresentationComposerForm(null);
                AppLog.Write("Editor-Selbsttest erfolgreich: " + composer.RunApplySelfTest());
                return;
            }

            // --inplace-self-test also counts as editing, so it opens the presenter in edit mode
            // as well as setting its own flag.
            bool edit = args.Any(argument => argument.Equals("--edit", StringComparison.OrdinalIgnoreCase)
                || argument.Equals("--compose", StringComparison.OrdinalIgnoreCase)
                || argument.Equals("--inplace-self-test", StringComparison.OrdinalIgnoreCase));
            bool inPlaceSelfTest = args.Any(argument => argument.Equals("--inplace-self-test", StringComparison.OrdinalIgnoreCase));
            // The first argument that does not start with -- becomes the path; if there is none,
            // the path is null.
            string path = args.FirstOrDefault(argument => !argument.StartsWith("--", StringComparison.Ordinal));

            AppLog.Write("Programmstart");
            StartupChecks.WarnIfTemporaryStorageIsFull();
            Application.Run(new PresenterForm(path, edit, inPlaceSelfTest));
        } catch (Exception exception) {
            AppLog.Write("Schwerer Startfehler", exception);
            MessageBox.Show("LanvoLin konnte nicht gestartet werden.\n\n" + exception.Message + "\n\nDiese Fehlermeldung wurde vom Chat LanvoLin erzeugt.", "LanvoLin", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private static void RunComposerSelfTest(string targetFolder) {
        var document = new PresentationDocument {
            Title = "LanvoLin Selbsttest",
            Header = "Selbsttest",
            Slides = [
                new SlideDocument { Kind = SlideKind.Text, Title = "Textfolie", Body = "Erste Zeile\nZweite Zeile" },
                new SlideDocument { Kind = SlideKind.Image, Title = "Bildfolie", Source = "https://example.invalid/bild.jpg", Caption = "Bildunterschrift" },
                new SlideDocument { Kind = SlideKind.Video, Title = "Videofolie", Source = "https://example.invalid/video.mp4", Caption = "Videounterschrift" },
                new SlideDocument { Kind = SlideKind.Website, Title = "Webseite", Source = "https://example.invalid/", Caption = "Webseitenfolie" }
            ]
        };

        // The folder is made absolute first, so a relative argument resolves against the current
        // working directory.
        PresentationProject.SaveAndRender(document, Path.GetFullPath(targetFolder));
    }
}
