// Stand-in for Microsoft's WebView2 control, which needs Edge's browser runtime on Windows and does
// not run under Mono. It is no browser: it serves pages from folders mapped to virtual host names,
// keeps a real navigation history, reads each page's <title>, shows title and address as plain text
// and runs no script. It holds only the members that LanvoLin's PresenterForm calls, plus
// PostWebMessageFromPage for tests.
using System.Drawing.Imaging;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source => CoreWebView2?.Current;

        public bool CanGoBack => CoreWebView2?.CanGoBack ?? false;

        public bool CanGoForward => CoreWebView2?.CanGoForward ?? false;

        /// <summary>
        /// The environment argument is ignored and the core is created at once, so the returned
        /// task is already complete. The real control starts a browser process and finishes later.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            CoreWebView2 ??= new CoreWebView2(this);
            return Task.CompletedTask;
        }

        public void GoBack() => CoreWebView2?.Go(-1);

        public void GoForward() => CoreWebView2?.Go(1);

        public void Reload() => CoreWebView2?.Go(0);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Render(e.Graphics);
        }

        internal void Render(Graphics graphics)
        {
            graphics.Clear(BackColor);
            using var brush = new SolidBrush(ForeColor);
            graphics.DrawString(CoreWebView2?.DocumentTitle + "\n" + Source, Font, brush, ClientRectangle);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public sealed class CoreWebView2Environment
    {
        private CoreWebView2Environment() { }

        /// <summary>
        /// Both folders are ignored and no runtime is looked for, so this never fails. The real
        /// method throws WebView2RuntimeNotFoundException when Edge's runtime is missing.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null) =>
            Task.FromResult(new CoreWebView2Environment());
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 view;
        private readonly Dictionary<string, string> mappedFolders = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<Uri> history = [];
        private int position = -1;

        internal CoreWebView2(WinForms.WebView2 view) => this.view = view;

        public CoreWebView2Settings Settings { get; } = new();

        public string DocumentTitle { get; private set; } = string.Empty;

        internal Uri Current => position >= 0 ? history[position] : null;

        internal bool CanGoBack => position > 0;

        internal bool CanGoForward => position < history.Count - 1;

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
#pragma warning disable CS0067 // no page opens a window here, and there is no browser process to fail
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
#pragma warning restore CS0067

        /// <summary>
        /// The access kind is not stored or applied here. In the real control it decides which
        /// pages may load the folder's files.
        /// </summary>
        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind) =>
            mappedFolders[hostName] = folderPath;

        public void Navigate(string uri)
        {
            var target = new Uri(uri);
            Load(target, () =>
            {
                history.RemoveRange(position + 1, history.Count - position - 1);
                history.Add(target);
                position++;
            });
        }

        /// <summary>Moves through the history by the given step; 0 reloads the current page.</summary>
        internal void Go(int step)
        {
            if (position + step >= 0 && position + step < history.Count)
                Load(history[position + step], () => position += step);
        }

        private void Load(Uri target, Action enterHistory) => view.BeginInvoke(new Action(() =>
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(target.AbsoluteUri);
            NavigationStarting?.Invoke(this, starting);
            // As in the real control, a cancelled navigation still completes, unsuccessfully.
            if (starting.Cancel)
            {
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.OperationCanceled));
                return;
            }

            enterHistory();
            string file = mappedFolders.TryGetValue(target.Host, out var folder)
                ? Path.Combine(folder, Uri.UnescapeDataString(target.AbsolutePath).TrimStart('/'))
                : null;
            bool found = file is not null && File.Exists(file);
            var title = found ? Regex.Match(File.ReadAllText(file), "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase) : Match.Empty;
            DocumentTitle = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value) : target.AbsoluteUri;
            view.Invalidate();
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(found,
                found ? CoreWebView2WebErrorStatus.Unknown : file is null ? CoreWebView2WebErrorStatus.HostNameNotResolved : CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse));
        }));

        /// <summary>There is no script engine here; the real control answers "null" for a script without a value.</summary>
        public Task<string> ExecuteScriptAsync(string javaScript) => Task.FromResult("null");

        /// <summary>
        /// The format argument is ignored and PNG is always written. The picture holds only what
        /// Render draws, not the rendered page as in the real control.
        /// </summary>
        public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
        {
            using var bitmap = new Bitmap(Math.Max(1, view.Width), Math.Max(1, view.Height));
            using (var graphics = Graphics.FromImage(bitmap))
                view.Render(graphics);
            bitmap.Save(imageStream, ImageFormat.Png);
            return Task.CompletedTask;
        }

        /// <summary>For tests: what the page's window.chrome.webview.postMessage does in the real control.</summary>
        public void PostWebMessageFromPage(string webMessageAsJson) => view.BeginInvoke(new Action(() =>
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(webMessageAsJson))));
    }

    /// <summary>
    /// These are stored but nothing here reads them. In the real control, false turns off the
    /// context menu, the developer tools or the status bar.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public class CoreWebView2NavigationStartingEventArgs(string uri) : EventArgs
    {
        public string Uri { get; } = uri;
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus) : EventArgs
    {
        public bool IsSuccess { get; } = isSuccess;
        public CoreWebView2WebErrorStatus WebErrorStatus { get; } = webErrorStatus;
    }

    public class CoreWebView2NewWindowRequestedEventArgs(string uri) : EventArgs
    {
        public string Uri { get; } = uri;
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson) : EventArgs
    {
        public string WebMessageAsJson { get; } = webMessageAsJson;
    }

    public class CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedKind processFailedKind) : EventArgs
    {
        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; } = processFailedKind;
    }

    public enum CoreWebView2ProcessFailedKind { BrowserProcessExited, RenderProcessExited }

    public enum CoreWebView2WebErrorStatus { Unknown, HostNameNotResolved, ErrorHttpInvalidServerResponse, OperationCanceled }

    public enum CoreWebView2HostResourceAccessKind { Allow }

    public enum CoreWebView2CapturePreviewImageFormat { Png }

    public class WebView2RuntimeNotFoundException : Exception { }
}
