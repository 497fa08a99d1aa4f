using Microsoft.Web.WebView2.WinForms;

namespace LanvoLin.Tests;

public class WindowTests
{
    [Fact]
    public void EditorSaveReplacesTheShownDocumentAndKeepsThePreviousVersion()
    {
        using var folder = new TestFolder();
        string index = PresentationProject.SaveAndRender(new PresentationDocument(), folder.Path);
        string original = File.ReadAllText(index);
        string second = Path.Combine(folder.Path, "zweite.html");
        File.WriteAllText(second, "<title>Zweite</title>");
        using var presenter = new PresenterForm(folder.Path, startInEditor: true);
        presenter.Show();
        var browser = presenter.Controls.OfType<WebView2>().Single();
        var editButton = presenter.Controls.OfType<ToolStrip>().Single().Items[1];
        TestFolder.WaitFor(() => editButton.Text == "Editor schließen");
        // Every dialog is counted and closed, so a wrong one fails the test instead of waiting.
        int dialogs = 0;
        using var dialogCloser = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
        dialogCloser.Tick += (_, _) => Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList().ForEach(form => { dialogs++; form.Close(); });

        // Messages are handled in order, so once the second save is written the empty one was
        // handled too: had it written, there would be a second backup.
        browser.CoreWebView2.PostWebMessageFromPage("""{"type":"save-presentation","html":" "}""");
        browser.CoreWebView2.PostWebMessageFromPage("""{"type":"save-presentation","html":"<!DOCTYPE html><title>Neu</title>"}""");
        TestFolder.WaitFor(() => File.ReadAllText(index) == "<!DOCTYPE html><title>Neu</title>");
        Assert.Equal(original, File.ReadAllText(Directory.GetFiles(Path.Combine(folder.Path, ".zensatra-backup")).Single()));

        // A link out of the folder is cancelled without an error; one to another page of the
        // folder leaves the editor behind, and the next save writes that page.
        browser.CoreWebView2.Navigate("ftp://example.invalid/");
        browser.CoreWebView2.Navigate("https://gva.local/zweite.html");
        TestFolder.WaitFor(() => browser.CoreWebView2.DocumentTitle == "Zweite");
        Assert.Equal(0, dialogs);
        Assert.Equal("Bearbeiten", editButton.Text);
        browser.CoreWebView2.PostWebMessageFromPage("""{"type":"save-presentation","html":"<title>Zweite neu</title>"}""");
        TestFolder.WaitFor(() => File.ReadAllText(second) == "<title>Zweite neu</title>");
        Assert.Equal("<!DOCTYPE html><title>Neu</title>", File.ReadAllText(index));
    }

    [Fact]
    public void SlideTypeListShowsGermanLabels()
    {
        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(child => All(child).Prepend(child));
        using var composer = new PresentationComposerForm(null);

        Assert.Equal("Bild", All(composer).OfType<ComboBox>().Single().GetItemText(SlideKind.Image));
    }
}
