using System.Diagnostics;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvoLin.Tests;

/// <summary>A temporary folder for one test, deleted afterwards; it also serves as XDG_DATA_HOME, so
/// the program's log lies under it.</summary>
internal sealed class TestFolder : IDisposable
{
    public string Path { get; } = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lanvolin-test-" + Guid.NewGuid().ToString("N"))).FullName;

    public string LogPath => System.IO.Path.Combine(Path, "ZensatraSoftware", "LanvoLin", "logs", "LanvoLin.log");

    public string Log => File.Exists(LogPath) ? File.ReadAllText(LogPath) : string.Empty;

    /// <summary>Starts the built LanvoLin.exe under Mono, as the README does.</summary>
    public Process Start(params string[] arguments)
    {
        var start = new ProcessStartInfo("mono", $"\"{System.IO.Path.Combine(AppContext.BaseDirectory, "LanvoLin.exe")}\" " + string.Join(" ", arguments.Select(argument => $"\"{argument}\"")))
        {
            UseShellExecute = false
        };
        start.EnvironmentVariables["XDG_DATA_HOME"] = Path;
        return Process.Start(start)!;
    }

    /// <summary>Runs LanvoLin.exe to its end and returns its exit code.</summary>
    public int Run(params string[] arguments)
    {
        using var process = Start(arguments);
        process.WaitForExit();
        return process.ExitCode;
    }

    /// <summary>Waits up to a minute for the condition; forms created on this thread keep running.</summary>
    public static void WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "Zeitüberschreitung");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    public void Dispose() => Directory.Delete(Path, true);
}
