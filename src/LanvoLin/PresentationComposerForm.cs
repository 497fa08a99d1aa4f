/*
 * Provides the editing window where a user builds a slideshow, orders and edits its slides, and
 * saves it to a project folder, then either hands the rendered result back to an owning
 * PresenterForm or opens it in a new process of the same executable. The in-memory
 * PresentationDocument is the single shared state. The editor fields are only a view of it:
 * LoadSelection copies the selected slide into the fields, and ApplyFields writes them back.
 * RefreshList rebuilds the list after every structural change. The loading flag stops those two
 * directions from feeding into each other while controls are being repopulated.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace LanvoLin;

/// <summary>
/// Non-maximized builder for one presentation slideshow made of
/// multiple text, image, video and website slides.
/// </summary>
internal sealed class PresentationComposerForm : Form
{
    private readonly ListBox slideList;
    private readonly TextBox presentationTitle;
    private readonly TextBox presentationHeader;
    private readonly ComboBox kind;
    private readonly TextBox title;
    private readonly TextBox body;
    private readonly TextBox source;
    private readonly TextBox caption;
    private readonly Label status;
    private readonly SplitContainer workspace;
    /// <summary>
    /// Holds the slideshow being edited. It is replaced wholesale by NewProject and OpenManifest
    /// and mutated in place by ApplyFields and the list commands.
    /// </summary>
    private PresentationDocument document;
    /// <summary>
    /// Stays null until a manifest is opened or the first save picks a folder; later saves reuse it
    /// without asking again.
    /// </summary>
    private string? projectFolder;
    /// <summary>
    /// Set while the code itself fills the list and fields, so that SelectedIndexChanged and
    /// ApplyFields do nothing during that time.
    /// </summary>
    private bool loading;

    /// <summary>
    /// Path returned by the last successful save; read by an owning form after this dialog closes
    /// with OK.
    /// </summary>
    public string? PreviewPath { get; private set; }

    public PresentationComposerForm(string? currentContentRoot)
    {
        slideList = new ListBox { Dock = DockStyle.Fill };
        presentationTitle = new TextBox { Dock = DockStyle.Fill };
        presentationHeader = new TextBox { Dock = DockStyle.Fill };
        kind = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
        title = new TextBox { Dock = DockStyle.Fill };
        body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        source = new TextBox { Dock = DockStyle.Fill };
        caption = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        status = new Label { Dock = DockStyle.Fill, AutoEllipsis = true };
        // The explicit 1000-pixel width comes before the splitter values so that 340, the minimums
        // 245 and 520, and the 7-pixel splitter all fit (245 + 520 + 7 = 772).
        workspace = new SplitContainer
        {
            Dock = DockStyle.Fill,
            Orientation = Orientation.Vertical,
            Size = new Size(1000, 700),
            SplitterDistance = 340,
            Panel1MinSize = 245,
            Panel2MinSize = 520,
            SplitterWidth = 7
        };
        document = new PresentationDocument();

        Text = "LanvoLin · Präsentation zusammenstellen";
        Width = 1180;
        Height = 780;
        MinimumSize = new Size(820, 600);
        StartPosition = FormStartPosition.CenterScreen;

        // The items stay boxed SlideKind values, so SelectedItem can be pattern-matched. The
        // Format handler only changes the displayed text to the German label.
        kind.Items.AddRange(Enum.GetValues<SlideKind>().Cast<object>().ToArray());
        kind.Format += (_, args) => args.Value = SlideDocument.KindLabel((SlideKind)args.ListItem);
        var commandBar = BuildCommandBar();
        workspace.Panel1.Controls.Add(BuildSlidePanel());
        workspace.Panel2.Controls.Add(BuildEditorPanel());
        workspace.SizeChanged += (_, _) => KeepEditorVisible();
        // The fill-docked workspace is added before the top-docked bar, so the bar claims its
        // strip first and the workspace fills only what remains.
        Controls.Add(workspace);
        Controls.Add(commandBar);
        commandBar.Dock = DockStyle.Top;
        // Panel widths are applied once the form is shown, because only then does the workspace
        // have its real client width.
        Shown += (_, _) => SetInitialPanelWidths();
        slideList.SelectedIndexChanged += (_, _) => LoadSelection();

        // If the current content root already holds a manifest, it opens automatically. Otherwise
        // the default document is shown.
        if (!string.IsNullOrWhiteSpace(currentContentRoot))
        {
            var suggested = Path.Combine(currentContentRoot, PresentationProject.ManifestName);
            if (File.Exists(suggested)) OpenManifest(suggested);
        }
        RefreshList();
    }

    private Control BuildCommandBar()
    {
        var bar = new FlowLayoutPanel
        {
            Height = 44,
            Dock = DockStyle.Top,
            Padding = new Padding(6),
            WrapContents = false,
            AutoScroll = true
        };
        bar.Controls.Add(Button("Neu", (_, _) => NewProject()));
        bar.Controls.Add(Button("Projekt öffnen", (_, _) => ChooseProject()));
        bar.Controls.Add(Button("Speichern", (_, _) => SaveProject(true)));
        bar.Controls.Add(Button("Speichern und anzeigen", (_, _) => Preview()));
        return bar;
    }

    private Control BuildSlidePanel()
    {
        var panel = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 3,
            ColumnCount = 1,
            Padding = new Padding(8)
        };
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
        panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 82));
        panel.Controls.Add(new Label { Text = "Folien", Font = new Font(Font, FontStyle.Bold), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
        panel.Controls.Add(slideList, 0, 1);
        var controls = new FlowLayoutPanel { Dock = DockStyle.Fill };
        controls.Controls.Add(Button("+ Text", (_, _) => AddSlide(SlideKind.Text)));
        controls.Controls.Add(Button("+ Bild", (_, _) => AddSlide(SlideKind.Image)));
        controls.Controls.Add(Button("+ Video", (_, _) => AddSlide(SlideKind.Video)));
        controls.Controls.Add(Button("+ Webseite", (_, _) => AddSlide(SlideKind.Website)));
        controls.Controls.Add(Button("↑", (_, _) => MoveSelected(-1)));
        controls.Controls.Add(Button("↓", (_, _) => MoveSelected(1)));
        controls.Controls.Add(Button("Löschen", (_, _) => DeleteSelected()));
        panel.Controls.Add(controls, 0, 2);
        return panel;
    }

    private Control BuildEditorPanel()
    {
        var table = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            ColumnCount = 3,
            RowCount = 9,
            Padding = new Padding(12)
        };
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 145));
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 118));
        // The 12-pixel third row is an empty spacer between the presentation fields and the slide
        // fields.
        foreach (var height in new[] { 34, 34, 12, 34, 34, 140, 34, 74, 42 })
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        AddField(table, 0, "Präsentation", presentationTitle);
        AddField(table, 1, "Kopfzeile", presentationHeader);
        AddField(table, 3, "Folientyp", kind);
        AddField(table, 4, "Folientitel", title);
        AddField(table, 5, "Text", body);
        AddField(table, 6, "Datei oder URL", source);
        // The button is created first with a no-op handler so that the real handler can pass the
        // button itself as the popup menu's anchor.
        var sourceButton = Button("Datei/URL …", (_, _) => { });
        sourceButton.Click += (_, _) => ChooseSourceOrUrl(sourceButton);
        table.Controls.Add(sourceButton, 2, 6);
        AddField(table, 7, "Bildunterschrift", caption);
        table.Controls.Add(Button("Änderungen übernehmen", (_, _) => ApplyFields()), 1, 8);
        // The status label shares row 8 with the apply button, sitting in the label column.
        table.Controls.Add(status, 0, 8);
        table.SetColumnSpan(status, 1);
        return table;
    }

    private void SetInitialPanelWidths()
    {
        if (workspace.ClientSize.Width <= 0) return;
        // Gives the slide list about a third of the width. For example, a 1000-pixel client width
        // gives 340 before clamping.
        SetSafeSplitterDistance((int)Math.Round(workspace.ClientSize.Width * 0.34));
    }

    private void KeepEditorVisible()
    {
        // The splitter moves only when the editor panel has shrunk below its 520-pixel minimum. It
        // then moves to the largest distance that restores that minimum.
        if (workspace.ClientSize.Width <= 0 || workspace.Panel2.Width >= workspace.Panel2MinSize) return;
        SetSafeSplitterDistance(workspace.ClientSize.Width - workspace.Panel2MinSize - workspace.SplitterWidth);
    }

    private void SetSafeSplitterDistance(int requestedDistance)
    {
        // Example: a width of 1000 gives 1000 − 520 − 7 = 473, so requests are clamped into
        // 245..473. Below 772 pixels no distance satisfies both minimums, and the assignment is
        // skipped.
        int maximum = workspace.ClientSize.Width - workspace.Panel2MinSize - workspace.SplitterWidth;
        if (maximum < workspace.Panel1MinSize) return;
        workspace.SplitterDistance = Math.Clamp(requestedDistance, workspace.Panel1MinSize, maximum);
    }

    private static void AddField(TableLayoutPanel table, int row, string label, Control control)
    {
        table.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, row);
        table.Controls.Add(control, 1, row);
    }

    private static Button Button(string text, EventHandler action)
    {
        var button = new Button { Text = text, AutoSize = true, Height = 30 };
        button.Click += action;
        return button;
    }

    private void NewProject()
    {
        // Unsaved edits are discarded without a prompt. Clearing projectFolder makes the next save
        // ask for a new folder.
        document = new PresentationDocument();
        projectFolder = null;
        PreviewPath = null;
        RefreshList();
        status.Text = "Neue Präsentation";
    }

    private void ChooseProject()
    {
        using OpenFileDialog dialog = new()
        {
            Title = "Zensatra-Präsentationsprojekt öffnen",
            Filter = "Zensatra-Präsentation (presentation.zensatra.json)|presentation.zensatra.json|JSON (*.json)|*.json"
        };
        if (dialog.ShowDialog(this) == DialogResult.OK) OpenManifest(dialog.FileName);
    }

    private void OpenManifest(string path)
    {
        try
        {
            document = PresentationProject.Load(path);
            // The manifest's directory becomes the project folder, so later saves write next to
            // the opened file.
            projectFolder = Path.GetDirectoryName(Path.GetFullPath(path));
            RefreshList();
            status.Text = projectFolder;
        }
        catch (Exception exception)
        {
            ShowError("Das Präsentationsprojekt konnte nicht geöffnet werden.", exception);
        }
    }

    private void AddSlide(SlideKind slideKind)
    {
        // Pending field edits are stored on the current slide before the new slide is appended and
        // selected, so they survive the list rebuild.
        if (slideList.SelectedIndex >= 0) ApplyFields();
        document.Slides.Add(new SlideDocument { Kind = slideKind, Title = "Neue " + SlideDocument.KindLabel(slideKind) + "folie" });
        RefreshList(document.Slides.Count - 1);
    }

    private void DeleteSelected()
    {
        int index = slideList.SelectedIndex;
        if (index < 0) return;
        document.Slides.RemoveAt(index);
        // Keeps the selection at the same position, or on the new last slide. For example,
        // deleting index 2 of three slides selects index 1. Deleting the only slide passes −1, and
        // RefreshList then clears the fields.
        RefreshList(Math.Min(index, document.Slides.Count - 1));
    }

    private void MoveSelected(int offset)
    {
        // Applying first saves unstored edits and leaves the selection in place, so the index read
        // next still points at the same slide.
        ApplyFields();
        int index = slideList.SelectedIndex;
        int target = index + offset;
        if (index < 0 || target < 0 || target >= document.Slides.Count) return;
        var slide = document.Slides[index];
        document.Slides.RemoveAt(index);
        // Remove-then-insert swaps neighbours. For example, index 1 with offset −1 moves that
        // slide to 0 and pushes the former first slide to 1.
        document.Slides.Insert(target, slide);
        RefreshList(target);
    }

    private void RefreshList(int selectedIndex = 0)
    {
        // Setting SelectedIndex below raises SelectionIndexChanged, which must not load half-built
        // state, so loading is held until the list is complete and LoadSelection is then called
        // once explicitly.
        loading = true;
        presentationTitle.Text = document.Title;
        presentationHeader.Text = document.Header;
        slideList.Items.Clear();
        foreach (var slide in document.Slides) slideList.Items.Add(slide);
        // An out-of-range request is clamped. The default 0 selects the first slide whenever any
        // slide exists.
        if (document.Slides.Count > 0)
            slideList.SelectedIndex = Math.Clamp(selectedIndex, 0, document.Slides.Count - 1);
        else
            ClearSlideFields();
        loading = false;
        LoadSelection();
    }

    private void LoadSelection()
    {
        if (loading || slideList.SelectedIndex < 0) return;
        loading = true;
        var slide = document.Slides[slideList.SelectedIndex];
        kind.SelectedItem = slide.Kind;
        title.Text = slide.Title;
        body.Text = slide.Body;
        source.Text = slide.Source;
        caption.Text = slide.Caption;
        // Text slides use only the body; the other kinds use source and caption. The toggle
        // happens here on load, not when the combo changes.
        body.Enabled = slide.Kind == SlideKind.Text;
        source.Enabled = slide.Kind != SlideKind.Text;
        caption.Enabled = slide.Kind != SlideKind.Text;
        loading = false;
    }

    private void ClearSlideFields()
    {
        // Leaving the kind empty tells ApplyFields that no kind was chosen, so it can infer one.
        kind.SelectedIndex = -1;
        title.Clear();
        body.Clear();
        source.Clear();
        caption.Clear();
    }

    /// <summary>
    /// Writes the editor fields back into the document. With no slide selected it creates the first
    /// slide from whatever was typed, so a user who fills the fields before pressing "+ Text" does
    /// not lose the input; with nothing chosen or typed it creates none.
    /// </summary>
    private void ApplyFields()
    {
        if (loading) return;
        document.Title = presentationTitle.Text.Trim();
        document.Header = presentationHeader.Text.Trim();
        int index = slideList.SelectedIndex;
        if (index < 0)
        {
            // Returning here with an untouched form keeps Save and Move from creating an empty
            // slide.
            if (kind.SelectedItem is null && new[] { title.Text, body.Text, source.Text, caption.Text }.All(string.IsNullOrWhiteSpace)) return;
            // Without an explicit kind, an http or https source makes a Website slide and anything
            // else a Text slide. For example, "C:\a.png" alone becomes Text.
            SlideKind requestedKind = kind.SelectedItem is SlideKind explicitKind
                ? explicitKind
                : IsWebUrl(source.Text) ? SlideKind.Website : SlideKind.Text;
            document.Slides.Add(new SlideDocument
            {
                Kind = requestedKind,
                Title = string.IsNullOrWhiteSpace(title.Text) ? "Neue Folie" : title.Text.Trim(),
                Body = body.Text.Trim(),
                Source = source.Text.Trim(),
                Caption = caption.Text.Trim()
            });
            // The new slide is the only one, since this branch runs only when nothing is selected,
            // so index 0 selects it.
            RefreshList(0);
            status.Text = "Erste Folie angelegt und übernommen";
            return;
        }
        var slide = document.Slides[index];
        // With no kind chosen, the slide keeps its previous kind.
        if (kind.SelectedItem is SlideKind selectedKind) slide.Kind = selectedKind;
        slide.Title = title.Text.Trim();
        slide.Body = body.Text.Trim();
        slide.Source = source.Text.Trim();
        slide.Caption = caption.Text.Trim();
        // The rebuild lets the list entry show the new title and kind through
        // SlideDocument.ToString.
        RefreshList(index);
        status.Text = "Änderungen übernommen";
    }

    private static bool IsWebUrl(string value) =>
        Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri) &&
        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    private void ChooseSourceOrUrl(Control anchor)
    {
        // A menu offering a local HTML file or a pasted URL appears when no slide is selected,
        // when Website is chosen, or when the source already holds a URL. Otherwise the file
        // dialog opens directly.
        if (slideList.SelectedIndex < 0 || kind.SelectedItem is SlideKind.Website
            || IsWebUrl(source.Text))
        {
            var menu = new ContextMenuStrip();
            // Website is assigned only if no kind is chosen, so that ChooseSource does not return
            // early. An explicitly chosen Text kind still suppresses the dialog.
            menu.Items.Add("Lokale HTML-Datei auswählen", null, (_, _) => { kind.SelectedItem ??= SlideKind.Website; ChooseSource(); });
            menu.Items.Add("URL aus Zwischenablage übernehmen", null, (_, _) => PasteWebsiteUrl());
            // Disposal is queued as a later message rather than run inside the menu's own Closed
            // event.
            menu.Closed += (_, _) => BeginInvoke(new Action(menu.Dispose));
            menu.Show(anchor, new Point(0, anchor.Height));
            return;
        }
        ChooseSource();
    }

    private void PasteWebsiteUrl()
    {
        string value = Clipboard.ContainsText() ? Clipboard.GetText().Trim() : string.Empty;
        if (!IsWebUrl(value))
        {
            MessageBox.Show(this,
                "In der Zwischenablage befindet sich keine vollständige HTTP- oder HTTPS-Adresse. Die URL kann auch direkt in das Feld „Datei oder URL“ eingetragen werden.",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Only the fields change here. The slide itself is updated when the user applies the
        // changes.
        source.Text = value;
        kind.SelectedItem = SlideKind.Website;
        status.Text = "URL übernommen; mit „Änderungen übernehmen“ bestätigen";
    }

    private void ChooseSource()
    {
        // A Text kind or no kind opens no dialog, since such slides have no file.
        if (kind.SelectedItem is not SlideKind slideKind || slideKind == SlideKind.Text) return;
        using OpenFileDialog dialog = new();
        dialog.CheckFileExists = true;
        // Website, and any kind without its own entry, gets the HTML filter.
        dialog.Filter = slideKind switch
        {
            SlideKind.Image => "Bilder|*.jpg;*.jpeg;*.png;*.gif;*.webp;*.bmp|Alle Dateien|*.*",
            SlideKind.Video => "Videos|*.mp4;*.webm;*.mov;*.m4v|Alle Dateien|*.*",
            _ => "Webseiten|*.html;*.htm|Alle Dateien|*.*"
        };
        if (dialog.ShowDialog(this) == DialogResult.OK) source.Text = dialog.FileName;
    }

    private bool SaveProject(bool showConfirmation)
    {
        // Applying first means typed but unapplied edits, including a not-yet-created first slide,
        // are included in the save.
        ApplyFields();
        if (document.Slides.Count == 0)
        {
            MessageBox.Show(this, "Bitte zuerst mindestens eine Folie anlegen.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        if (projectFolder is null)
        {
            using FolderBrowserDialog folder = new() { Description = "Ordner für die neue Präsentation auswählen", UseDescriptionForTitle = true };
            if (folder.ShowDialog(this) != DialogResult.OK) return false;
            projectFolder = folder.SelectedPath;
        }
        try
        {
            // Writes the project and its rendered output. The returned path is kept for Preview
            // and for the owner.
            PreviewPath = PresentationProject.SaveAndRender(document, projectFolder);
            status.Text = "Gespeichert: " + projectFolder;
            if (showConfirmation)
                MessageBox.Show(this, "Die Präsentation wurde gespeichert und offline erzeugt.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }
        catch (Exception exception)
        {
            ShowError("Die Präsentation konnte nicht gespeichert werden.", exception);
            return false;
        }
    }

    private void Preview()
    {
        if (!SaveProject(false)) return;
        // When opened from a PresenterForm, the dialog closes with OK so that form can pick up
        // PreviewPath. Otherwise the saved presentation is shown by starting another instance of
        // this executable.
        if (Owner is PresenterForm)
        {
            DialogResult = DialogResult.OK;
            Close();
            return;
        }
        try
        {
            var startInfo = new ProcessStartInfo(Application.ExecutablePath) { UseShellExecute = true, WorkingDirectory = AppContext.BaseDirectory };
            // A successful SaveProject has just assigned PreviewPath from the save call.
            startInfo.ArgumentList.Add(PreviewPath!);
            Process.Start(startInfo);
            Close();
        }
        catch (Exception exception)
        {
            ShowError("Die gespeicherte Präsentation konnte nicht angezeigt werden.", exception);
        }
    }

    private void ShowError(string message, Exception exception)
    {
        // The error is logged before the modal message so the record exists even if the box is
        // left open.
        AppLog.Write(message, exception);
        MessageBox.Show(this, message + "\n\n" + exception.Message + "\n\nDiese Fehlermeldung wurde vom Chat LanvoLin erzeugt.",
            "LanvoLin", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }


    /// <summary>
    /// Expects a form with no slides and nothing selected. It drives ApplyFields' creation branch
    /// with only a title and a URL and checks that exactly one Website slide results. Single throws
    /// if the count is not one.
    /// </summary>
    internal string RunApplySelfTest()
    {
        title.Text = "Automatisch angelegte Webseite";
        source.Text = "https://example.invalid/presentation";
        ApplyFields();
        var slide = document.Slides.Single();
        if (slideList.Items.Count != 1 || slide.Kind != SlideKind.Website || slide.Source != source.Text)
            throw new InvalidOperationException("Die erste Folie oder ihre URL wurde nicht korrekt übernommen.");
        return "slides=" + slideList.Items.Count + "; kind=" + slide.Kind + "; source=" + slide.Source;
    }
}

/// <summary>
/// The serialized root of a project: titles shown by the rendered slideshow and the ordered slides.
/// </summary>
internal sealed class PresentationDocument
{
    public string Title { get; set; } = "Meine Präsentation";
    public string Header { get; set; } = "Meine Präsentation";
    public List<SlideDocument> Slides { get; set; } = [];
}

internal sealed class SlideDocument
{
    /// <summary>
    /// Stores the kind by name rather than by number in the JSON.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SlideKind Kind { get; set; }
    public string Title { get; set; } = "Neue Folie";
    public string Body { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public string Caption { get; set; } = string.Empty;
    /// <summary>
    /// This text is what the slide list displays, for example "Bild · Neue Bildfolie" for a slide
    /// added with "+ Bild".
    /// </summary>
    public override string ToString() => KindLabel(Kind) + " · " + Title;
    /// <summary>
    /// Gives the German display name used by the combo, the list and new-slide titles. Any value
    /// without a label falls back to its enum name.
    /// </summary>
    public static string KindLabel(SlideKind kind) => kind switch
    {
        SlideKind.Text => "Text",
        SlideKind.Image => "Bild",
        SlideKind.Video => "Video",
        SlideKind.Website => "Webseite",
        _ => kind.ToString()
    };
}
