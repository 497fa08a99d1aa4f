/*
 * End-to-end tests that start the built LanvoLin.exe under Mono with command-line switches, then
 * check its exit code, the files it writes and its log. With --self-test it writes a four-slide
 * project to the given folder. With --editor-self-test it logs a one-slide check. Started with a
 * project folder, it opens the presenter, which logs each page it loads and saves a preview image.
 */
namespace LanvoLin.Tests;

public class ProgramTests
{
    [Fact]
    public void SelfTestWritesTheFourSlideProjectThatLoadReadsBack()
    {
        using var folder = new TestFolder();
        string target = Path.Combine(folder.Path, "projekt");

        Assert.Equal(0, folder.Run("--self-test", target));

        foreach (string name in new[] { "index.html", "presenter.css", "presenter.js" })
            Assert.True(File.Exists(Path.Combine(target, name)), name);
        PresentationDocument document = PresentationProject.Load(Path.Combine(target, PresentationProject.ManifestName));
        Assert.Equal(new[] { SlideKind.Text, SlideKind.Image, SlideKind.Video, SlideKind.Website }, document.Slides.Select(slide => slide.Kind).ToArray());
        Assert.Contains("<title>LanvoLin Selbsttest</title>", File.ReadAllText(Path.Combine(target, "index.html")));
    }

    [Fact]
    public void SelfTestThatCannotWriteTheProjectReportsTheErrorAndExitsWithOne()
    {
        using var folder = new TestFolder();
        // A directory named index.html makes writing that file fail, so the self-test must exit
        // with 1 and leave an error report in the target folder.
        Directory.CreateDirectory(Path.Combine(folder.Path, "index.html"));

        Assert.Equal(1, folder.Run("--self-test", folder.Path));
        Assert.StartsWith("chat=LanvoLin ", File.ReadAllText(Path.Combine(folder.Path, "self-test-error.txt")));
    }

    [Fact]
    public void EditorSelfTestLogsOneWebsiteSlide()
    {
        using var folder = new TestFolder();

        folder.Run("--editor-self-test");

        Assert.Contains("Editor-Selbsttest erfolgreich: slides=1; kind=Website; source=https://example.invalid/presentation", folder.Log);
    }

    [Fact]
    public void PresenterLoadsTheRenderedProjectAndSavesThePreview()
    {
        using var folder = new TestFolder();
        string project = Path.Combine(folder.Path, "projekt");
        folder.Run("--self-test", project);

        // The presenter does not exit on its own after saving its preview, so it is killed once
        // the log shows the save.
        using var presenter = folder.Start(project);
        try
        {
            TestFolder.WaitFor(() => folder.Log.Contains("Startansicht gespeichert"));
        }
        finally
        {
            presenter.Kill();
        }

        Assert.Contains("Seite geladen: LanvoLin Selbsttest | https://gva.local/index.html", folder.Log);
        // The preview image is written into the same folder as the log, under the test folder's
        // XDG_DATA_HOME.
        Assert.True(new FileInfo(Path.Combine(Path.GetDirectoryName(folder.LogPath)!, "startup-preview.png")).Length > 0);
    }
}
