/*
 * Shows a local HTML presentation inside WebView2 and lets the user edit it in place. After the
 * window is first shown, the WebView2 environment is created with a persistent user data folder,
 * the navigation and message events are attached, and the first content is resolved and loaded
 * through a virtual host mapped to the file's folder. Navigation to that host or to about: stays
 * in the view, and every other target is cancelled and handed to the system shell. The editor is a
 * script injected into the page that reports back through web messages, and the form answers by
 * calling page functions. contentRoot and currentDocument are set by LoadLocalContent and updated
 * after each completed navigation, and they decide which file a save overwrites and where inserted
 * media are copied.
 */
using System.Diagnostics;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace LanvoLin;

/// <summary>
/// Main window that shows a local HTML presentation in WebView2 through a virtual host mapping,
/// with a toolbar, fullscreen mode, and an injected in-page editor that saves back to the shown
/// document.
/// </summary>
internal sealed class PresenterForm : Form
{
    /// <summary>
    /// The host that LoadLocalContent maps the content folder to and HandleNavigationStarting keeps
    /// inside the view. Any other host is treated as external and opened in the system browser.
    /// </summary>
    private const string LocalHost = "gva.local";

    /// <summary>
    /// The black default background is what shows behind a page until it paints.
    /// </summary>
    private readonly WebView2 browser = new()
    {
        Dock = DockStyle.Fill,
        DefaultBackgroundColor = Color.Black
    };

    private readonly ToolStrip toolbar = new()
    {
        GripStyle = ToolStripGripStyle.Hidden,
        BackColor = Color.FromArgb(8, 24, 39),
        ForeColor = Color.White
    };

    private readonly ToolStripLabel locationLabel = new()
    {
        ForeColor = Color.LightBlue,
        TextAlign = ContentAlignment.MiddleLeft
    };

    private readonly ToolStripButton backButton = new("Zurück");
    private readonly ToolStripButton forwardButton = new("Weiter");
    private readonly ToolStripButton reloadButton = new("Neu laden");
    private readonly ToolStripButton openButton = new("Öffnen");
    private readonly ToolStripButton editButton = new("Bearbeiten");
    private readonly ToolStripButton composeButton = new("Zusammenstellen");
    private readonly ToolStripButton folderButton = new("Ordner");
    private readonly ToolStripButton fullscreenButton = new("Vollbild");

    /// <summary>
    /// Null until the first content is loaded; editing, media insertion and the folder button all
    /// do nothing or report an error while it is null.
    /// </summary>
    private string? contentRoot;
    /// <summary>
    /// A path relative to contentRoot. After navigating inside the folder it can include
    /// subfolders, such as "kapitel/teil 2.html".
    /// </summary>
    private string currentDocument = "index.html";
    private bool fullscreen;
    /// <summary>
    /// These four fields are written on entering fullscreen and read only on leaving it, so they
    /// are meaningful only while fullscreen is true.
    /// </summary>
    private FormBorderStyle previousBorderStyle;
    private Rectangle previousBounds;
    private FormWindowState previousWindowState;
    private bool previousTopMost;
    /// <summary>
    /// Makes the startup screenshot happen once per form lifetime, on the first successful
    /// navigation.
    /// </summary>
    private bool capturedFirstView;
    /// <summary>
    /// True once the editor script has run in the current page. A new navigation or an
    /// "editor-closed" message from the page resets it, because a new page no longer holds the
    /// injected script.
    /// </summary>
    private bool editorActive;
    /// <summary>
    /// Both flags are one-shot: they are consumed by the first successful navigation and cleared
    /// there.
    /// </summary>
    private bool startEditorRequested;
    private bool runEditorSelfTest;

    public PresenterForm(
        string requestedContent,
        bool startInEditor = false,
        bool runSelfTest = false)
    {
        Text = "LanvoLin";
        BackColor = Color.Black;
        ForeColor = Color.White;
        Width = 1440;
        Height = 900;
        StartPosition = FormStartPosition.CenterScreen;
        startEditorRequested = startInEditor;
        runEditorSelfTest = runSelfTest;

        // Lets the form's KeyDown see shortcuts before the focused child control handles them.
        KeyPreview = true;

        toolbar.Items.AddRange(new ToolStripItem[]
        {
            openButton,
            editButton,
            composeButton,
            new ToolStripSeparator(),
            backButton,
            forwardButton,
            reloadButton,
            new ToolStripSeparator(),
            folderButton,
            fullscreenButton,
            locationLabel
        });

        // WinForms docks controls from the back of the z-order forward, so the toolbar, added
        // last, takes the top edge first and the browser's Fill gets the remaining area.
        Controls.Add(browser);
        Controls.Add(toolbar);
        toolbar.Dock = DockStyle.Top;

        openButton.Click += (_, _) => ChooseContent();
        editButton.Click += async (_, _) => await ToggleEditorAsync();
        composeButton.Click += (_, _) => OpenComposer();
        // GoBack and GoForward are only called when history allows them; HandleNavigationCompleted
        // also disables these buttons when they are not possible.
        backButton.Click += (_, _) => { if (browser.CanGoBack) browser.GoBack(); };
        forwardButton.Click += (_, _) => { if (browser.CanGoForward) browser.GoForward(); };
        reloadButton.Click += (_, _) => browser.Reload();
        folderButton.Click += (_, _) => OpenContentFolder();
        fullscreenButton.Click += (_, _) => ToggleFullscreen();

        KeyDown += HandlePresenterKey;
        // The same handler is attached to the form and to the browser control, so the shortcuts
        // work whichever has focus.
        browser.KeyDown += HandlePresenterKey;

        // WebView2 is set up only after the window is visible, so errors from initialization
        // appear over a shown window.
        Shown += async (_, _) =>
        {
            ShowInTaskbar = true;
            WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
            AppLog.Write("Hauptfenster sichtbar; WebView2 wird initialisiert");
            // Yielding lets pending window messages such as painting run before the slower
            // WebView2 setup starts.
            await Task.Yield();
            await InitializeBrowserAsync(requestedContent);
        };
    }

    private async Task InitializeBrowserAsync(string requestedContent)
    {
        try
        {
            Directory.CreateDirectory(AppPaths.WebViewState);
            // A null browser folder uses the installed runtime, and AppPaths.WebViewState keeps
            // cache and cookies between runs.
            var environment = await CoreWebView2Environment.CreateAsync(null, AppPaths.WebViewState);
            await browser.EnsureCoreWebView2Async(environment);

            browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
            browser.CoreWebView2.Settings.AreDevToolsEnabled = true;
            browser.CoreWebView2.Settings.IsStatusBarEnabled = false;
            // The handlers are attached before the first Navigate, so the very first navigation is
            // filtered, tracked and can trigger the editor start.
            browser.CoreWebView2.NavigationStarting += HandleNavigationStarting;
            browser.CoreWebView2.NavigationCompleted += HandleNavigationCompleted;
            browser.CoreWebView2.NewWindowRequested += HandleNewWindowRequested;
            browser.CoreWebView2.WebMessageReceived += HandleEditorWebMessage;
            browser.CoreWebView2.ProcessFailed += (_, args) =>
                AppLog.Write($"WebView2-Prozessfehler: {args.ProcessFailedKind}");

            var initialPath = ResolveInitialPath(requestedContent);
            if (initialPath is null)
            {
                // With no usable start path the file dialog opens; if it is cancelled the view
                // stays empty until the user opens something.
                ChooseContent();
                return;
            }

            LoadLocalContent(initialPath);
        }
        catch (WebView2RuntimeNotFoundException)
        {
            ShowError("Die Microsoft Edge WebView2-Laufzeit fehlt. Bitte Microsoft Edge beziehungsweise die WebView2-Laufzeit installieren und das Programm erneut starten.");
        }
        catch (Exception error)
        {
            AppLog.Write("Browser konnte nicht initialisiert werden", error);
            ShowError("Die Präsentationsoberfläche konnte nicht initialisiert werden.\n\n" + error.Message);
        }
    }

    /// <summary>
    /// An existing file or folder given as the argument wins; it is resolved against the working
    /// directory. Otherwise the first candidate file that exists is used, in array order, and null
    /// is returned when none exists. Because only File.Exists is checked for candidates, a
    /// candidate folder never matches. With a base directory X\bin\Release\, the fourth candidate
    /// is X\praesentation\index.html. A malformed argument makes GetFullPath throw, and that lands
    /// in the general catch of InitializeBrowserAsync.
    /// </summary>
    private string? ResolveInitialPath(string requestedContent)
    {
        if (!string.IsNullOrWhiteSpace(requestedContent))
        {
            var requestedPath = Path.GetFullPath(requestedContent);
            if (Directory.Exists(requestedPath) || File.Exists(requestedPath))
                return requestedPath;
        }

        var candidates = new[]
        {
            AppPaths.StarterPresentation,
            Path.Combine(AppContext.BaseDirectory, "content", "index.html"),
            Path.Combine(AppContext.BaseDirectory, "content", "praesentation", "index.html"),
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "praesentation", "index.html")),
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "praesentation", "index.html"))
        };

        return candidates.FirstOrDefault(File.Exists);
    }

    private void ChooseContent()
    {
        using var dialog = new OpenFileDialog
        {
            Title = "Lokale Präsentation oder Webseite öffnen",
            Filter = "Webseiten (*.html;*.htm)|*.html;*.htm|Alle Dateien (*.*)|*.*",
            CheckFileExists = true,
            Multiselect = false
        };

        if (dialog.ShowDialog(this) == DialogResult.OK)
            LoadLocalContent(dialog.FileName);
    }

    /// <summary>
    /// Accepts a folder, which must contain index.html, or a file. On success the virtual host
    /// points at the file's folder, so relative links and assets resolve inside that folder. On a
    /// missing file or index the current page and state stay as they were.
    /// </summary>
    private void LoadLocalContent(string path)
    {
        if (Directory.Exists(path))
        {
            var index = Path.Combine(path, "index.html");
            if (!File.Exists(index))
            {
                ShowError("Der gewählte Ordner enthält keine index.html.");
                return;
            }

            path = index;
        }

        if (!File.Exists(path))
        {
            ShowError("Die Datei wurde nicht gefunden:\n" + path);
            return;
        }

        // contentRoot and currentDocument together name the file that SaveEditedPresentationAsync
        // overwrites.
        contentRoot = Path.GetDirectoryName(Path.GetFullPath(path));
        currentDocument = Path.GetFileName(path);

        browser.CoreWebView2.SetVirtualHostNameToFolderMapping(
            LocalHost,
            contentRoot!,
            CoreWebView2HostResourceAccessKind.Allow);

        // The file name is percent-escaped, so "meine folie.html" is requested as
        // "meine%20folie.html".
        browser.CoreWebView2.Navigate("https://" + LocalHost + "/" + Uri.EscapeDataString(currentDocument));
        locationLabel.Text = contentRoot;
        browser.Focus();
    }

    /// <summary>
    /// The composer opens on the current content folder; "Speichern und anzeigen" ends it with OK
    /// and the saved presentation is shown here.
    /// </summary>
    private void OpenComposer()
    {
        // contentRoot may be null here when nothing has been loaded yet. PreviewPath is read only
        // after an OK result.
        using var composer = new PresentationComposerForm(contentRoot);
        if (composer.ShowDialog(this) == DialogResult.OK)
            LoadLocalContent(composer.PreviewPath!);
    }

    /// <summary>
    /// A URI that cannot be parsed as absolute is left to proceed untouched. Pages on the mapped
    /// host and about: pages stay in the view, and the editor state resets because the new page
    /// drops the injected script. Any other target, including file: URIs, is cancelled and passed
    /// to OpenExternal.
    /// </summary>
    private void HandleNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs args)
    {
        if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var target))
            return;

        if (target.Host.Equals(LocalHost, StringComparison.OrdinalIgnoreCase) ||
            target.Scheme.Equals("about", StringComparison.OrdinalIgnoreCase))
        {
            editorActive = false;
            editButton.Text = "Bearbeiten";
            return;
        }

        args.Cancel = true;
        OpenExternal(target.AbsoluteUri);
    }

    private void HandleNewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs args)
    {
        // Marking the request handled stops WebView2 from opening its own popup window, so
        // target=_blank links and window.open go through the same scheme filter.
        args.Handled = true;
        OpenExternal(args.Uri);
    }

    /// <summary>
    /// Only http, https and mailto addresses are passed on, through the shell, to the default
    /// browser or mail program. Other schemes are only logged, and a shell failure is logged and
    /// shown.
    /// </summary>
    private void OpenExternal(string address)
    {
        if (!Uri.TryCreate(address, UriKind.Absolute, out var target) ||
            !(target.Scheme == Uri.UriSchemeHttp ||
              target.Scheme == Uri.UriSchemeHttps ||
              target.Scheme == Uri.UriSchemeMailto))
        {
            AppLog.Write("Externer Link mit nicht unterstütztem Schema wird nicht geöffnet: " + address);
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
        }
        catch (Exception error)
        {
            AppLog.Write("Externer Link konnte nicht geöffnet werden: " + address, error);
            ShowError("Der externe Link konnte nicht geöffnet werden.\n\n" + address + "\n\n" + error.Message);
        }
    }

    private async void HandleNavigationCompleted(
        object? sender,
        CoreWebView2NavigationCompletedEventArgs args)
    {
        // The button state is refreshed after every navigation, successful or not.
        backButton.Enabled = browser.CanGoBack;
        forwardButton.Enabled = browser.CanGoForward;

        if (!args.IsSuccess)
        {
            // A navigation cancelled in HandleNavigationStarting, such as an external link opened
            // outside, also ends here; the page stays and nothing failed.
            if (args.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled)
                return;
            AppLog.Write($"Navigation fehlgeschlagen: {args.WebErrorStatus} | {browser.Source}");
            ShowError($"Die Seite konnte nicht geladen werden.\n\n{browser.Source}\n\nFehler: {args.WebErrorStatus}");
            return;
        }

        AppLog.Write($"Seite geladen: {browser.CoreWebView2.DocumentTitle} | {browser.Source}");
        // Links and history can lead to another page of the folder; the editor saves the page shown.
        if (browser.Source.Host.Equals(LocalHost, StringComparison.OrdinalIgnoreCase))
            currentDocument = Uri.UnescapeDataString(browser.Source.AbsolutePath.TrimStart('/'));

        // The editor start requested on the command line applies only to the first successful
        // navigation.
        if (startEditorRequested)
        {
            startEditorRequested = false;
            await EnableEditorAsync();

            if (runEditorSelfTest)
            {
                runEditorSelfTest = false;
                // ExecuteScriptAsync returns the script result as JSON, so the stringified
                // self-test result arrives encoded twice, as a JSON string literal.
                var result = await browser.CoreWebView2.ExecuteScriptAsync(
                    "JSON.stringify(window.zensatraEditor.selfTest())");
                AppLog.Write("Direkter Editor-Selbsttest: " + result);
                // The close is queued with BeginInvoke so it runs after this handler returns, not
                // in the middle of the WebView2 event.
                BeginInvoke(new Action(Close));
                return;
            }
        }

        // The first successful view is saved as a PNG under the data root's logs folder. A failure
        // here is only logged and never interrupts the presentation.
        if (!capturedFirstView)
        {
            capturedFirstView = true;

            try
            {
                var destination = Path.Combine(AppPaths.DataRoot, "logs", "startup-preview.png");
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                // The stream must stay open until CapturePreviewAsync finishes writing, which is
                // why it is disposed at the end of this block.
                using var stream = File.Create(destination);
                await browser.CoreWebView2.CapturePreviewAsync(
                    CoreWebView2CapturePreviewImageFormat.Png,
                    stream);
                AppLog.Write("Startansicht gespeichert: " + destination);
            }
            catch (Exception error)
            {
                AppLog.Write("Startansicht konnte nicht gespeichert werden", error);
            }
        }
    }

    /// <summary>
    /// Escape is taken only while fullscreen and otherwise reaches the page. Ctrl+E starts the
    /// editor toggle without waiting for it, so the key handler returns at once.
    /// </summary>
    private void HandlePresenterKey(object? sender, KeyEventArgs args)
    {
        if (args.KeyCode == Keys.F11)
        {
            ToggleFullscreen();
            args.Handled = true;
        }
        else if (args.KeyCode == Keys.Escape && fullscreen)
        {
            ToggleFullscreen();
            args.Handled = true;
        }
        else if (args.Control && args.KeyCode == Keys.O)
        {
            ChooseContent();
            args.Handled = true;
        }
        else if (args.Control && args.KeyCode == Keys.E)
        {
            _ = ToggleEditorAsync();
            args.Handled = true;
        }
        else if (args.KeyCode == Keys.F5)
        {
            browser.Reload();
            args.Handled = true;
        }
    }

    /// <summary>
    /// Saves border style, bounds, window state and TopMost before entering fullscreen and restores
    /// exactly those on exit. The toolbar is hidden while fullscreen.
    /// </summary>
    private void ToggleFullscreen()
    {
        if (!fullscreen)
        {
            previousBorderStyle = FormBorderStyle;
            previousBounds = Bounds;
            previousWindowState = WindowState;
            previousTopMost = TopMost;

            FormBorderStyle = FormBorderStyle.None;
            // The state is set to Normal before the screen-sized Bounds are applied, so they
            // affect the visible window rather than a maximized one.
            WindowState = FormWindowState.Normal;
            Bounds = Screen.FromControl(this).Bounds;
            TopMost = true;
            toolbar.Visible = false;
            fullscreen = true;
        }
        else
        {
            TopMost = previousTopMost;
            FormBorderStyle = previousBorderStyle;
            Bounds = previousBounds;
            WindowState = previousWindowState;
            toolbar.Visible = true;
            fullscreen = false;
        }

        browser.Focus();
    }

    private void OpenContentFolder()
    {
        if (contentRoot is null)
            return;

        // The path is quoted so that a folder name with spaces reaches Explorer as one argument.
        Process.Start(new ProcessStartInfo("explorer.exe", "\"" + contentRoot + "\"")
        {
            UseShellExecute = true
        });
    }

    /// <summary>
    /// While the editor is active, only the page's own toggle is called, and the optional chaining
    /// makes that a no-op if the page lacks the editor. editorActive stays true until the page
    /// sends "editor-closed" or a navigation starts.
    /// </summary>
    private async Task ToggleEditorAsync()
    {
        if (browser.CoreWebView2 is null || contentRoot is null)
        {
            ShowError("Zum Bearbeiten muss zuerst eine lokale Präsentation geöffnet sein.");
            return;
        }

        if (editorActive)
            await browser.CoreWebView2.ExecuteScriptAsync("window.zensatraEditor?.toggle();");
        else
            await EnableEditorAsync();
    }

    /// <summary>
    /// The script is read from disk on every call and run in the current page. It has to be
    /// injected again after each navigation, because a new page no longer holds it.
    /// </summary>
    private async Task EnableEditorAsync()
    {
        try
        {
            var scriptPath = Path.Combine(AppContext.BaseDirectory, "Resources", "inplace-editor.js");
            if (!File.Exists(scriptPath))
            {
                ShowError("Der Bearbeitungsmodus fehlt:\n" + scriptPath);
                return;
            }

            var script = await File.ReadAllTextAsync(scriptPath, System.Text.Encoding.UTF8);
            await browser.CoreWebView2.ExecuteScriptAsync(script);
            editorActive = true;
            editButton.Text = "Editor schließen";
            browser.Focus();
            AppLog.Write("Direkter Bearbeitungsmodus aktiviert");
        }
        catch (Exception error)
        {
            AppLog.Write("Direkter Bearbeitungsmodus konnte nicht aktiviert werden", error);
            ShowError("Der direkte Bearbeitungsmodus konnte nicht gestartet werden.\n\n" + error.Message);
        }
    }

    /// <summary>
    /// Expects an object of the form {type, html?, kind?}. Unknown types and messages without a
    /// type are ignored, and so is a save message without html, because the when guard fails and no
    /// other case matches. A non-object message, such as a plain string, makes TryGetProperty
    /// throw, and that, like invalid JSON, ends in the error box.
    /// </summary>
    private async void HandleEditorWebMessage(
        object? sender,
        CoreWebView2WebMessageReceivedEventArgs args)
    {
        try
        {
            using var message = JsonDocument.Parse(args.WebMessageAsJson);
            if (!message.RootElement.TryGetProperty("type", out var type))
                return;

            switch (type.GetString())
            {
                case "save-presentation" when
                    message.RootElement.TryGetProperty("html", out var html):
                    await SaveEditedPresentationAsync(html.GetString() ?? string.Empty);
                    break;

                case "choose-media":
                    // A missing or null kind falls back to "image".
                    var mediaKind = message.RootElement.TryGetProperty("kind", out var kind)
                        ? kind.GetString() ?? "image"
                        : "image";
                    await ChooseAndInsertMediaAsync(mediaKind);
                    break;

                case "editor-closed":
                    editorActive = false;
                    editButton.Text = "Bearbeiten";
                    browser.Focus();
                    break;
            }
        }
        catch (Exception error)
        {
            AppLog.Write("Editor-Nachricht konnte nicht verarbeitet werden", error);
            ShowError("Eine Änderung aus dem Bearbeitungsmodus konnte nicht verarbeitet werden.\n\n" + error.Message);
        }
    }

    /// <summary>
    /// Rejects empty or whitespace-only HTML and reports every outcome to the page through
    /// SendEditorResultAsync. When the target does not exist yet, no backup is made and the file is
    /// created.
    /// </summary>
    private async Task SaveEditedPresentationAsync(string html)
    {
        if (contentRoot is null || string.IsNullOrWhiteSpace(html))
        {
            await SendEditorResultAsync(
                "error",
                "Die Präsentation enthält keine speicherbaren Daten. Diese Fehlermeldung wurde vom Chat LanvoLin erzeugt.");
            return;
        }

        var targetPath = Path.Combine(contentRoot, currentDocument);

        try
        {
            var extension = Path.GetExtension(targetPath);
            // Only .html or .htm documents are overwritten. Anything else ends in the error
            // path and the file is left untouched.
            if (!extension.Equals(".html", StringComparison.OrdinalIgnoreCase) &&
                !extension.Equals(".htm", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Bearbeitet werden können nur HTML-Präsentationen.");
            }

            // The previous version is copied into .zensatra-backup before overwriting. A failed
            // copy throws before the write happens, so the original survives.
            if (File.Exists(targetPath))
            {
                var backupDirectory = Path.Combine(contentRoot, ".zensatra-backup");
                Directory.CreateDirectory(backupDirectory);
                var original = new FileInfo(targetPath);
                // Example: index.html is backed up as index-vor-editor-<yyyyMMdd-HHmmss-fff>.html,
                // using local time to the millisecond.
                var backupPath = Path.Combine(
                    backupDirectory,
                    $"{Path.GetFileNameWithoutExtension(targetPath)}-vor-editor-{DateTimeOffset.Now:yyyyMMdd-HHmmss-fff}{extension}");
                // overwrite false makes an existing backup name throw, which aborts the save
                // before the target is written. The copied times make the backup carry the
                // original's creation and write times.
                File.Copy(targetPath, backupPath, false);
                File.SetCreationTimeUtc(backupPath, original.CreationTimeUtc);
                File.SetLastWriteTimeUtc(backupPath, original.LastWriteTimeUtc);
            }

            // UTF8Encoding(false) writes UTF-8 without a byte order mark.
            await File.WriteAllTextAsync(targetPath, html, new System.Text.UTF8Encoding(false));
            AppLog.Write("Präsentation direkt gespeichert: " + targetPath);
            await SendEditorResultAsync(
                "saved",
                "Präsentation gespeichert. Vorherige Fassungen liegen im Ordner .zensatra-backup.");
        }
        catch (Exception error)
        {
            AppLog.Write("Direktes Speichern ist fehlgeschlagen", error);
            await SendEditorResultAsync(
                "error",
                "Die Präsentation konnte nicht gespeichert werden: " + error.Message +
                ". Diese Fehlermeldung wurde vom Chat LanvoLin erzeugt.");
        }
    }

    /// <summary>
    /// Only "video", in any case, selects the video dialog; every other kind gets the image dialog.
    /// A cancelled dialog, or a null contentRoot, returns without a message to the page.
    /// </summary>
    private async Task ChooseAndInsertMediaAsync(string kind)
    {
        if (contentRoot is null)
            return;

        using var dialog = new OpenFileDialog
        {
            Title = kind.Equals("video", StringComparison.OrdinalIgnoreCase)
                ? "Video einfügen"
                : "Bild einfügen",
            Filter = kind.Equals("video", StringComparison.OrdinalIgnoreCase)
                ? "Videos (*.mp4;*.webm;*.mov;*.m4v)|*.mp4;*.webm;*.mov;*.m4v|Alle Dateien (*.*)|*.*"
                : "Bilder (*.png;*.jpg;*.jpeg;*.gif;*.webp;*.svg)|*.png;*.jpg;*.jpeg;*.gif;*.webp;*.svg|Alle Dateien (*.*)|*.*",
            CheckFileExists = true,
            Multiselect = false
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;

        try
        {
            var assetsDirectory = Path.Combine(contentRoot, "assets");
            Directory.CreateDirectory(assetsDirectory);
            var source = new FileInfo(dialog.FileName);
            // Never overwrites an existing asset, because UniqueDestination picks a free name and
            // the copy uses overwrite false.
            var destination = UniqueDestination(assetsDirectory, source.Name);
            File.Copy(source.FullName, destination, false);
            File.SetCreationTimeUtc(destination, source.CreationTimeUtc);
            File.SetLastWriteTimeUtc(destination, source.LastWriteTimeUtc);

            // The path is relative to contentRoot and always uses forward slashes, as page URLs
            // need.
            var relativePath = "assets/" + Path.GetFileName(destination);
            // Serializing both values as JSON literals keeps quotes or backslashes in a file name
            // from breaking the script.
            var script =
                $"window.zensatraEditorInsertMedia({JsonSerializer.Serialize(kind)}, {JsonSerializer.Serialize(relativePath)});";
            await browser.CoreWebView2.ExecuteScriptAsync(script);
            AppLog.Write("Medium in Präsentation übernommen: " + destination);
        }
        catch (Exception error)
        {
            AppLog.Write("Medium konnte nicht übernommen werden", error);
            await SendEditorResultAsync(
                "error",
                "Die Mediendatei konnte nicht übernommen werden: " + error.Message +
                ". Diese Fehlermeldung wurde vom Chat LanvoLin erzeugt.");
        }
    }

    /// <summary>
    /// Tries the plain name first, then numbers from 2 upward before the extension. Example: with
    /// photo.png and photo-2.png present, it returns photo-3.png.
    /// </summary>
    private static string UniqueDestination(string directory, string fileName)
    {
        var destination = Path.Combine(directory, fileName);
        if (!File.Exists(destination))
            return destination;

        var name = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var index = 2;

        while (true)
        {
            destination = Path.Combine(directory, $"{name}-{index}{extension}");
            if (!File.Exists(destination))
                return destination;
            index++;
        }
    }

    /// <summary>
    /// Reports a save or insert result to the page. The page must define zensatraEditorHostResult.
    /// </summary>
    private Task SendEditorResultAsync(string kind, string message)
    {
        // Both arguments go into the script as JSON literals. The returned task completes when the
        // page has run the call.
        var script =
            $"window.zensatraEditorHostResult({JsonSerializer.Serialize(kind)}, {JsonSerializer.Serialize(message)});";
        return browser.CoreWebView2.ExecuteScriptAsync(script);
    }

    /// <summary>
    /// The box is modal and owned by the form, so the window stays blocked until it is dismissed. A
    /// fixed sentence is appended to every message.
    /// </summary>
    private void ShowError(string message)
    {
        MessageBox.Show(
            this,
            message + "\n\nDiese Fehlermeldung wurde vom Chat LanvoLin erzeugt.",
            "LanvoLin",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
    }
}
