/*
 * Drives a one-button install: InstallCommand runs Installer, which stops if a packages folder
 * already exists under local app data. Otherwise it prepares a FreedomInstaller folder there,
 * downloads the release zip into it, extracts the zip in place and launches the setup executable.
 * DisplayMessage is also the helper's AppendProcess callback, so the helper's lines and the view
 * model's own lines accumulate in the same Message text. ProgressBarVisible stays on while the
 * sequence runs and goes off after the last step or after the first exception, which skips every
 * remaining step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using System.Windows.Input;

namespace Freedom.Deployment;

public class MainWindowViewModel : ObservableRecipient
{
    private bool _progressBarVisible;
    private string _message;

    private InstallerHelper _installerHelper;

    /// <summary>
    /// When the environment variable is unset, the built-in default release address is used
    /// instead.
    /// </summary>
    private readonly string _urlPath = Environment.GetEnvironmentVariable("FREEDOM_RELEASES_URL") ?? "https://downloads.example/freedom-velopack/RELEASES.zip";
    private readonly string _appDataPath = "", _installerPath = "";
    private readonly string _releaseFileName = "Freedom_Release.zip";
    private readonly string _installerAppShellName = "Freedom.AppShell-win-Setup.exe";
    private readonly string _freedomInstaller = "FreedomInstaller";

    public MainWindowViewModel()
    {
        InstallCommand = new RelayCommand(Installer);
        _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _installerPath = Path.Combine(_appDataPath, _freedomInstaller);
        _installerHelper = new InstallerHelper();
        _installerHelper.AppendProcess = DisplayMessage;
    }


    public bool ProgressBarVisible
    {
        get => _progressBarVisible;
        set => SetProperty(ref _progressBarVisible, value);
    }
    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }
    public ICommand InstallCommand { get; private set; }

    /// <summary>
    /// Declared async void because RelayCommand takes an Action; the catch below handles every
    /// step's exception, so none escapes to the dispatcher.
    /// </summary>
    private async void Installer()
    {
        ProgressBarVisible = true;
        Message = "";
        try
        {
            CheckIfSoftwareInstallation();
            // Each 500 ms await returns control to the UI thread between the synchronous steps,
            // letting the bound message and progress bar refresh; seven delays add 3.5 seconds.
            await Task.Delay(500);
            _installerHelper.CreateFolderIfNotExists(_installerPath); //Create directory
            await Task.Delay(500);
            // The folder is emptied before the download, so neither the new zip nor the extracted
            // files meet leftovers from an earlier run.
            _installerHelper.DeleteFolderIfContents(_installerPath);  //Si hay contenido , eliminalo
            await Task.Delay(500);
            await _installerHelper.DownloadFileAsync(_urlPath, Path.Combine(_installerPath, _releaseFileName));  //Descargar archivo
            await Task.Delay(500);
            _installerHelper.ThrowIfFileNotDownload(Path.Combine(_installerPath, _releaseFileName));  //Verificar si el archivo existe
            await Task.Delay(500);
            _installerHelper.ZipFileExtractToDirectory(Path.Combine(_installerPath, _releaseFileName), _installerPath);  //Extrae el zip y lo pone en local
            await Task.Delay(500);
            _installerHelper.ExecuteInstaller(Path.Combine(_installerPath, _installerAppShellName));  //Ejecuta el .exe
            await Task.Delay(500);
            DisplayMessage("PROCESS : Finalizado con exito");
            ProgressBarVisible = false;
        }
        catch (Exception e)
        {
            DisplayMessage(e.Message);
            ProgressBarVisible = false;
        }
    }
    /// <summary>
    /// Each line is added after a newline, so after Installer resets Message to "" the text begins
    /// with an empty line.
    /// </summary>
    private void DisplayMessage(string message)
    {
        Message += "\n" + message;
    }
    /// <summary>
    /// Checks only whether the packages folder exists; the throw happens before any folder is
    /// created or emptied.
    /// </summary>
    private void CheckIfSoftwareInstallation()
    {
        var appShellFolder = Path.Combine(_appDataPath, "Freedom.AppShell", "packages");

        if (Directory.Exists(appShellFolder))
        {
            throw new Exception("Freedom.AppShell ya esta instalado.");
        }
    }
}
