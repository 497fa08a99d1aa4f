/*
 * Fixed paths under the per-user local application data folder: the data root, the starter
 * presentation's index.html and the WebView state folder.
 */
namespace LanvoLin;

internal static class AppPaths {
    public static string DataRoot { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZensatraSoftware", "LanvoLin");
    public static string StarterPresentation { get; } = Path.Combine(DataRoot, "Praesentationen", "Startpraesentation", "index.html");
    public static string WebViewState { get; } = Path.Combine(DataRoot, "state", "webview-lanvolin-v1");
}
