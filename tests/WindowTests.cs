using Microsoft.Web.WebView2.WinForms;

namespace LanvoLin.Tests;

public class WindowTests
{
    [Fact]
    public void EditorSaveReplacesTheStartDocumentAndKeepsThePreviousVersion()
    {
        using var folder = new TestFolder();
        string index = PresentationProject.SaveAndRender(new PresentationDocument(), folder.Path);
        string original = File.ReadAllText(index);
        using var presenter = new PresenterForm(folder.Path);
        presenter.Show();
        var browser = presenter.Controls.OfType<WebView2>().Single();
        TestFolder.WaitFor(() => browser.Source is not null);

        // Messages are handled in order, so once the second save is written the empty one was
        // handled too: had it written, there would be a second backup.
        browser.CoreWebView2.PostWebMessageFromPage("""{"type":"save-presentation","html":" "}""");
        browser.CoreWebView2.PostWebMessageFromPage("""{"type":"save-presentation","html":"<!DOCTYPE html><title>Neu</title>"}""");
        TestFolder.WaitFor(() => File.ReadAllText(index) == "<!DOCTYPE html><title>Neu</title>");

        Assert.Equal(original, File.ReadAllText(Directory.GetFiles(Path.Combine(folder.Path, ".zensatra-backup")).Single()));
    }

    [Fact]
    public void SlideTypeListShowsGermanLabels()
    {
        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(child => All(child).Prepend(child));
        using var composer = new PresentationComposerForm(null);

        Assert.Equal("Bild", All(composer).OfType<ComboBox>().Single().GetItemText(SlideKind.Image));
    }
}
