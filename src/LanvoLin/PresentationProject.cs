/*
 * Turns a PresentationDocument into a self-contained folder that can be opened offline, and reads
 * its manifest back. SaveAndRender first copies local slide sources into "webseiten" or "assets"
 * subfolders and rewrites each slide's Source to a forward-slash path relative to the folder. It
 * then serializes the changed document as the manifest and writes index.html, the stylesheet and
 * the script. Load uses the same serializer options, so slide kinds round-trip as names. In the
 * generated page only one section is visible at a time, and the script loads each website frame
 * only when its slide is first shown.
 */
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LanvoLin;

/// <summary>Reads and writes an editable Präsentationsprojekt and renders the offline HTML presentation.</summary>
internal static class PresentationProject
{
    /// <summary>
    /// File name of the manifest inside the target folder; Load takes a full path to such a file.
    /// </summary>
    public const string ManifestName = "presentation.zensatra.json";
    /// <summary>
    /// Shared by Load and SaveAndRender so both agree on the format: SlideKind is written as its
    /// name (e.g. "Website"), and property names match regardless of case on read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static PresentationDocument Load(string manifestPath)
    {
        string json = File.ReadAllText(manifestPath, Encoding.UTF8);
        // A JSON literal null deserializes to null and is turned into InvalidDataException;
        // malformed JSON throws from the serializer instead.
        return JsonSerializer.Deserialize<PresentationDocument>(json, JsonOptions)
               ?? throw new InvalidDataException("Die Präsentationsdatei ist leer oder ungültig.");
    }

    /// <summary>Imports external sources into the project folder, writes the manifest and renders index.html.</summary>
    public static string SaveAndRender(PresentationDocument document, string targetFolder)
    {
        Directory.CreateDirectory(targetFolder);
        // Must run before serialization so the manifest records the project-relative paths; it
        // changes Source on the caller's document in place.
        NormalizeAndImportSources(document, targetFolder);

        string manifestPath = Path.Combine(targetFolder, ManifestName);
        // UTF8Encoding(false) writes no byte-order mark.
        File.WriteAllText(manifestPath, JsonSerializer.Serialize(document, JsonOptions), new UTF8Encoding(false));

        File.WriteAllText(Path.Combine(targetFolder, "index.html"), RenderHtml(document), new UTF8Encoding(false));

        // The fixed stylesheet and script are rewritten on every save, replacing earlier copies.
        File.WriteAllText(Path.Combine(targetFolder, "presenter.css"), Css, new UTF8Encoding(false));
        File.WriteAllText(Path.Combine(targetFolder, "presenter.js"), JavaScript, new UTF8Encoding(false));

        return Path.Combine(targetFolder, "index.html");
    }

    private static void NormalizeAndImportSources(PresentationDocument document, string targetFolder)
    {
        // Text slides are skipped, so their Source is never touched.
        foreach (SlideDocument slide in document.Slides.Where(item => item.Kind != SlideKind.Text))
        {
            string source = slide.Source.Trim();
            // && binds tighter than ||: an empty source, or an absolute http/https URL, is kept
            // trimmed; other schemes such as file: fall through to the path checks.
            if (source.Length == 0 || Uri.TryCreate(source, UriKind.Absolute, out Uri? remote) &&
                (remote.Scheme == Uri.UriSchemeHttp || remote.Scheme == Uri.UriSchemeHttps))
            {
                slide.Source = source;
                continue;
            }

            // A relative path is resolved against the process's current directory.
            string absoluteSource = Path.GetFullPath(source);
            if (File.Exists(absoluteSource))
            {
                // Image and video files go to "assets"; a single-file website goes to "webseiten".
                string destinationFolder = Path.Combine(targetFolder, slide.Kind == SlideKind.Website ? "webseiten" : "assets");
                Directory.CreateDirectory(destinationFolder);
                string destination = UniqueDestination(destinationFolder, Path.GetFileName(absoluteSource));
                CopyFilePreservingTimes(absoluteSource, destination);
                // E.g. C:\Bilder\foto.png with assets/foto.png already present becomes
                // "assets/foto-2.png".
                slide.Source = $"{(slide.Kind == SlideKind.Website ? "webseiten" : "assets")}/{Path.GetFileName(destination)}".Replace('\\', '/');
            }
            else if (Directory.Exists(absoluteSource) && slide.Kind == SlideKind.Website)
            {
                string sourceFolder = absoluteSource.TrimEnd(Path.DirectorySeparatorChar);
                string projectFolder = Path.GetFullPath(targetFolder).TrimEnd(Path.DirectorySeparatorChar);
                // Blocks copying a folder that contains the target, which would copy the export
                // into itself. Appending the separator keeps C:\Vor from matching
                // C:\Vortrag\Export, while C:\Vortrag does match. The comparison ignores case.
                if (projectFolder.Equals(sourceFolder, StringComparison.OrdinalIgnoreCase) ||
                    projectFolder.StartsWith(sourceFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Der Präsentationsordner oder einer seiner übergeordneten Ordner kann nicht als Webseitenquelle kopiert werden.");
                }

                // For a folder named "site.v1" the suffix lands before the dot, giving
                // "site-2.v1".
                string destination = UniqueDestination(Path.Combine(targetFolder, "webseiten"), new DirectoryInfo(absoluteSource).Name);
                CopyDirectoryPreservingTimes(absoluteSource, destination);
                // Entry page: a top-level index.html if present, else the first top-level *.htm*
                // file that GetFiles returns. Subfolders are not searched.
                string entryPath = File.Exists(Path.Combine(destination, "index.html"))
                    ? "index.html"
                    : Directory.GetFiles(destination, "*.htm*").Select(Path.GetFileName).FirstOrDefault()
                      ?? throw new InvalidDataException("Der Webseitenordner enthält keine HTML-Datei: " + absoluteSource);
                // E.g. "webseiten/site/index.html".
                slide.Source = $"webseiten/{Path.GetFileName(destination)}/{entryPath}".Replace('\\', '/');
            }
            else if (!Path.IsPathFullyQualified(source))
            {
                // A relative path that exists neither as a file nor as a matching folder is kept
                // as written. When rendered it resolves relative to index.html.
                slide.Source = source.Replace('\\', '/');
            }
            else
            {
                // A rooted path that was not found fails the whole save before the manifest is
                // written. Sources already copied in this loop stay in the folder.
                throw new FileNotFoundException("Die Quelle wurde nicht gefunden: " + source);
            }
        }
    }

    /// <summary>
    /// Checks files and folders alike, because a name taken by either cannot be reused. It tries
    /// name, then name-2 up to name-9999, and throws after that. The name is only checked, not
    /// reserved.
    /// </summary>
    private static string UniqueDestination(string folder, string name)
    {
        Directory.CreateDirectory(folder);
        string destination = Path.Combine(folder, name);
        if (!File.Exists(destination) && !Directory.Exists(destination)) return destination;

        string stem = Path.GetFileNameWithoutExtension(name);
        string extension = Path.GetExtension(name);
        for (int number = 2; number < 10_000; number++)
        {
            destination = Path.Combine(folder, $"{stem}-{number}{extension}");
            if (!File.Exists(destination) && !Directory.Exists(destination)) return destination;
        }

        throw new IOException($"Für '{name}' konnte kein freier Dateiname erzeugt werden.");
    }

    private static void CopyFilePreservingTimes(string source, string destination)
    {
        var info = new FileInfo(source);
        // overwrite false makes an existing destination throw rather than be replaced.
        File.Copy(source, destination, overwrite: false);
        // The timestamps are set explicitly so the copy carries the source's creation and
        // last-write times.
        File.SetCreationTimeUtc(destination, info.CreationTimeUtc);
        File.SetLastWriteTimeUtc(destination, info.LastWriteTimeUtc);
    }

    private static void CopyDirectoryPreservingTimes(string source, string destination)
    {
        var info = new DirectoryInfo(source);
        Directory.CreateDirectory(destination);
        foreach (DirectoryInfo directory in info.GetDirectories())
            CopyDirectoryPreservingTimes(directory.FullName, Path.Combine(destination, directory.Name));
        foreach (FileInfo file in info.GetFiles())
            CopyFilePreservingTimes(file.FullName, Path.Combine(destination, file.Name));
        // Folder times are set after the contents are copied, because adding entries would
        // otherwise change the folder's last-write time again.
        Directory.SetCreationTimeUtc(destination, info.CreationTimeUtc);
        Directory.SetLastWriteTimeUtc(destination, info.LastWriteTimeUtc);
    }

    private static string RenderHtml(PresentationDocument document)
    {
        static string Paragraphs(string value)
        {
            // Carriage returns are removed, the text is split on line feeds and empty lines are
            // dropped; "A\r\n\r\nB" gives <p>A</p> and <p>B</p>.
            return string.Join(Environment.NewLine,
                value.Replace("\r", string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => "<p>" + H(line) + "</p>"));
        }

        var slides = new StringBuilder();
        for (int index = 0; index < document.Slides.Count; index++)
        {
            SlideDocument slide = document.Slides[index];
            // The first slide is marked active in the markup, so it shows even before the script
            // runs.
            string active = index == 0 ? " is-active" : string.Empty;
            // Website frames get data-src instead of src so they do not load until shown; an
            // unknown kind yields an empty section.
            string content = slide.Kind switch
            {
                SlideKind.Text => $"<article class=\"card\"><h2>{H(slide.Title)}</h2>{Paragraphs(slide.Body)}</article>",
                SlideKind.Image => $"<figure><img src=\"{H(slide.Source)}\" alt=\"{H(slide.Title)}\"><figcaption>{H(slide.Caption)}</figcaption></figure>",
                SlideKind.Video => $"<figure><video src=\"{H(slide.Source)}\" controls preload=\"metadata\"></video><figcaption>{H(slide.Caption)}</figcaption></figure>",
                SlideKind.Website => $"<div class=\"caption\">{H(slide.Caption)}</div><iframe data-src=\"{H(slide.Source)}\" title=\"{H(slide.Title)}\"></iframe>",
                _ => string.Empty
            };
            // The lower-cased kind becomes a CSS class, e.g. class="slide website is-active".
            slides.AppendLine($"<section class=\"slide {slide.Kind.ToString().ToLowerInvariant()}{active}\" data-title=\"{H(slide.Title)}\">{content}</section>");
        }

        // With $$ only {{...}} interpolates, so single braces stay literal. The counter starts at
        // "Seite 1 / N", and the script overwrites it.
        return $$"""
<!doctype html>
<html lang="de">
<head><meta charset="utf-8"><meta name="viewport" content="width=device-width,initial-scale=1">
<title>{{H(document.Title)}}</title><link rel="stylesheet" href="presenter.css"></head>
<body><header><h1>{{H(document.Header)}}</h1><button id="page">Seite 1 / {{document.Slides.Count}}</button></header>
<main id="slides">{{slides}}</main>
<nav><button id="previous" aria-label="Vorherige Seite">‹</button><button id="fullscreen">Vollbild</button><button id="next" aria-label="Nächste Seite">›</button></nav>
<script src="presenter.js"></script></body></html>
""";
    }

    /// <summary>
    /// HtmlEncode escapes quotes as well as &lt;, &gt; and &amp;, so the result is used in both
    /// element text and attribute values.
    /// </summary>
    internal static string H(string value) => WebUtility.HtmlEncode(value);

    /// <summary>
    /// Slides are hidden by default and only the .is-active one is shown as flex. Each slide's
    /// height is the viewport minus the 70px header.
    /// </summary>
    private const string Css =
        ":root{color-scheme:dark;font-family:Segoe UI,Arial,sans-serif}*{box-sizing:border-box}body{margin:0;background:#050d16;color:#eef7ff;overflow:hidden}" +
        "header{height:70px;padding:14px 26px;display:flex;align-items:center;justify-content:space-between;background:#081827;border-bottom:1px solid #23435c}h1{font-size:24px;margin:0;color:#8ed8ff}" +
        "header button,nav button{color:#fff;background:#15364d;border:1px solid #3b779d;border-radius:8px;padding:9px 15px}.slide{display:none;height:calc(100vh - 70px);padding:5vh 6vw 9vh;align-items:center;justify-content:center}" +
        ".slide.is-active{display:flex}.card{max-width:1050px;background:linear-gradient(145deg,#10283b,#0b1c2b);padding:4vh 4vw;border:1px solid #39637e;border-radius:22px;box-shadow:0 18px 60px #0009}" +
        ".card h2{font-size:46px;margin-top:0}.card p{font-size:27px;line-height:1.45}figure{margin:0;width:100%;height:100%;display:flex;flex-direction:column;align-items:center;justify-content:center}" +
        "img,video{max-width:100%;max-height:88%;object-fit:contain}figcaption,.caption{font-size:22px;margin:10px;text-align:center}iframe{width:100%;height:calc(100% - 42px);border:1px solid #39637e;background:#fff}" +
        "nav{position:fixed;bottom:18px;left:50%;transform:translateX(-50%);display:flex;gap:10px;z-index:5}nav button{font-size:18px;min-width:110px}#previous,#next{font-size:30px;min-width:60px}";

    /// <summary>
    /// show wraps with (next+length)%length. With 3 slides, stepping back from 0 gives (−1+3)%3 =
    /// 2, the last slide. A frame's src is set once from data-src and kept afterward. Space calls
    /// preventDefault so the page does not scroll.
    /// </summary>
    private const string JavaScript = """
(()=>{const slides=[...document.querySelectorAll('.slide')],page=document.querySelector('#page');let current=0;
function show(next){if(!slides.length)return;current=(next+slides.length)%slides.length;slides.forEach((s,i)=>s.classList.toggle('is-active',i===current));const frame=slides[current].querySelector('iframe[data-src]');if(frame&&!frame.src)frame.src=frame.dataset.src;page.textContent=`Seite ${current+1} / ${slides.length}`;}
document.querySelector('#previous').onclick=()=>show(current-1);document.querySelector('#next').onclick=()=>show(current+1);
document.querySelector('#fullscreen').onclick=()=>document.fullscreenElement?document.exitFullscreen():document.documentElement.requestFullscreen();
addEventListener('keydown',e=>{if(['ArrowRight','PageDown',' '].includes(e.key)){e.preventDefault();show(current+1);}else if(['ArrowLeft','PageUp'].includes(e.key))show(current-1);});show(0);})();
""";
}
