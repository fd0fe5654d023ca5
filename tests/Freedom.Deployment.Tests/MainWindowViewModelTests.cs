/*
 * xUnit tests that run the view model's install command against a local stub release server, with
 * XDG_DATA_HOME pointed at a temporary folder so every file the tests check lives there. The class
 * fixture starts the server once for the whole class, and each test sets FREEDOM_RELEASES_URL to
 * pick which file it serves.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Freedom.Deployment.Tests;

public class MainWindowViewModelTests : IDisposable, IClassFixture<ReleaseServer>
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty temp folder,
    /// which Dispose deletes.
    /// </summary>
    private readonly string _localAppData = Directory.CreateTempSubdirectory().FullName;
    private readonly ReleaseServer _server;

    public MainWindowViewModelTests(ReleaseServer server)
    {
        _server = server;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _localAppData);
    }

    public void Dispose()
    {
        // Cleared so the next test does not inherit the previous test's release URL.
        Environment.SetEnvironmentVariable("FREEDOM_RELEASES_URL", null);
        Directory.Delete(_localAppData, true);
    }

    [Fact]
    public void InstallRefusesWhenAppShellIsAlreadyInstalled()
    {
        Directory.CreateDirectory(Path.Combine(_localAppData, "Freedom.AppShell", "packages"));
        var viewModel = new MainWindowViewModel();

        viewModel.InstallCommand.Execute(null);

        Assert.EndsWith("Freedom.AppShell ya esta instalado.", viewModel.Message);
        Assert.False(viewModel.ProgressBarVisible);
        Assert.False(Directory.Exists(Path.Combine(_localAppData, "FreedomInstaller")));
    }

    [Fact]
    public async Task InstallDownloadsUnpacksAndStartsTheSetup()
    {
        Environment.SetEnvironmentVariable("FREEDOM_RELEASES_URL", _server.Url + "RELEASES.zip");
        var installerPath = Path.Combine(_localAppData, "FreedomInstaller");
        // These stale entries let the test check that installing empties the installer folder
        // first.
        Directory.CreateDirectory(Path.Combine(installerPath, "stale"));
        File.WriteAllText(Path.Combine(installerPath, "stale.txt"), "");
        var viewModel = new MainWindowViewModel();

        viewModel.InstallCommand.Execute(null);
        // Checked right after Execute returns, so the progress bar must already be visible while
        // the download is still running.
        Assert.True(viewModel.ProgressBarVisible);
        await WaitUntil(() => !viewModel.ProgressBarVisible);

        Assert.EndsWith("PROCESS : Finalizado con exito", viewModel.Message);
        Assert.False(Directory.Exists(Path.Combine(installerPath, "stale")));
        Assert.False(File.Exists(Path.Combine(installerPath, "stale.txt")));
        Assert.True(File.Exists(Path.Combine(installerPath, "Freedom.AppShell-win-Setup.exe")));
        // The packages folder can appear after the progress bar hides, so the test waits for it
        // separately.
        await WaitUntil(() => Directory.Exists(Path.Combine(_localAppData, "Freedom.AppShell", "packages")));
    }

    [Fact]
    public async Task InstallStopsWhenTheDownloadFails()
    {
        Environment.SetEnvironmentVariable("FREEDOM_RELEASES_URL", _server.Url + "missing.zip");
        var viewModel = new MainWindowViewModel();

        viewModel.InstallCommand.Execute(null);
        await WaitUntil(() => !viewModel.ProgressBarVisible);

        Assert.Contains("EXCEPTION:DownloadFileAsync", viewModel.Message);
        Assert.DoesNotContain("Finalizado", viewModel.Message);
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        // Polls at most 300 times, 100 ms apart (about 30 s); the final assert turns a timeout
        // into a test failure.
        for (var i = 0; i < 300 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }
}

// Starts stubs/release-server on a free loopback port for the tests, and ends it.
public class ReleaseServer : IDisposable
{
    private readonly Process _process;

    public ReleaseServer()
    {
        // Port 0 makes the OS pick a free port; the listener is stopped to release it for the
        // server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _process = Process.Start(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/release-server"), port.ToString());
        Url = $"http://127.0.0.1:{port}/";
        for (var i = 0; ; i++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (i < 100) { Thread.Sleep(100); }
        }
    }

    public string Url { get; }

    /// <summary>
    /// Runs once the class's tests finish, since the fixture lives for the whole class.
    /// </summary>
    public void Dispose() => _process.Kill();
}
