using Xunit;

namespace Freedom.Deployment.Tests;

public class MainWindowViewModelTests : IDisposable
{
    private readonly string _localAppData = Directory.CreateTempSubdirectory().FullName;

    public MainWindowViewModelTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _localAppData);
    }

    public void Dispose() => Directory.Delete(_localAppData, true);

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
}
