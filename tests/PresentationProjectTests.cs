/*
 * Tests of how PresentationProject saves and reads back a presentation. SaveAndRender copies image
 * files and website folders into the project folder, rewrites each slide's Source to a path
 * relative to it, and writes the manifest and an index.html. Load reads the manifest back. The
 * first test covers name collisions, copied folders, trimmed web links and the rendered page. The
 * second checks that a missing file, a website folder that contains the project, and a manifest
 * whose whole text is null are each refused with their own exception.
 */
namespace LanvoLin.Tests;

public class PresentationProjectTests
{
    private static SlideDocument Slide(SlideKind kind, string source) => new() { Kind = kind, Source = source };

    [Fact]
    public void SourcesAreImportedUnderFreeNamesOrKeptAsLinks()
    {
        using var folder = new TestFolder();
        string image = Path.Combine(folder.Path, "bild.png");
        File.WriteAllText(image, "png");
        string site = Directory.CreateDirectory(Path.Combine(folder.Path, "seite")).FullName;
        File.WriteAllText(Path.Combine(site, "index.html"), "<html></html>");
        string other = Directory.CreateDirectory(Path.Combine(folder.Path, "andere")).FullName;
        File.WriteAllText(Path.Combine(other, "start.htm"), "<html></html>");
        var document = new PresentationDocument
        {
            Slides = [Slide(SlideKind.Image, image), Slide(SlideKind.Image, image), Slide(SlideKind.Website, site), Slide(SlideKind.Website, other), Slide(SlideKind.Video, " https://example.invalid/film.mp4 ")]
        };
        string project = Path.Combine(folder.Path, "projekt");

        PresentationProject.SaveAndRender(document, project);

        // Each website folder is copied under webseiten with its own name. Source then points at
        // the start page found inside it, which is index.html in one folder and start.htm in the
        // other.
        Assert.Equal(new[] { "assets/bild.png", "assets/bild-2.png", "webseiten/seite/index.html", "webseiten/andere/start.htm", "https://example.invalid/film.mp4" },
            PresentationProject.Load(Path.Combine(project, PresentationProject.ManifestName)).Slides.Select(slide => slide.Source));
        Assert.Equal("png", File.ReadAllText(Path.Combine(project, "assets", "bild-2.png")));
        Assert.True(File.Exists(Path.Combine(project, "webseiten", "andere", "start.htm")));
        // Website slides appear in the rendered index.html as iframes whose data-src holds the
        // copied page's relative path.
        Assert.Contains("<iframe data-src=\"webseiten/seite/index.html\"", File.ReadAllText(Path.Combine(project, "index.html")));
    }

    [Fact]
    public void MissingSourcesEnclosingFoldersAndEmptyManifestsAreRefused()
    {
        using var folder = new TestFolder();
        string project = Path.Combine(folder.Path, "projekt");

        Assert.Throws<FileNotFoundException>(() => PresentationProject.SaveAndRender(
            new PresentationDocument { Slides = [Slide(SlideKind.Image, Path.Combine(folder.Path, "fehlt.png"))] }, project));
        // folder.Path contains the project folder itself, so copying it as a website would copy
        // the project into itself.
        Assert.Throws<InvalidOperationException>(() => PresentationProject.SaveAndRender(
            new PresentationDocument { Slides = [Slide(SlideKind.Website, folder.Path)] }, project));
        string manifest = Path.Combine(folder.Path, PresentationProject.ManifestName);
        File.WriteAllText(manifest, "null");
        Assert.Throws<InvalidDataException>(() => PresentationProject.Load(manifest));
    }
}
