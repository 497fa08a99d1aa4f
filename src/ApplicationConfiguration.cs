/// <summary>
/// Sets the process-wide WinForms defaults for visual styles, GDI text rendering and per-monitor
/// DPI scaling.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
    }
}
