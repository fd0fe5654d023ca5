/*
 * Downloads, unpacks and launches an installer, reporting each finished step as a text line
 * through the AppendProcess callback. Every public method except ThrowIfFileNotDownload calls
 * AppendProcess on success, so the callback must be set before any of them runs. On failure, each
 * public step catches the exception and throws a new Exception whose message is
 * "EXCEPTION:<method> | " followed by the original message, so a caller can show it as one line.
 * DownloadFileAsync hands the transfer to the private GetFileAsync with a new HttpClient and a
 * five-minute cancellation token.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;

namespace Freedom.Deployment;

public class InstallerHelper
{
    /// <summary>
    /// Receives every progress line; if it is null, the first reporting call throws, and that
    /// exception is wrapped like any other step failure.
    /// </summary>
    public Action<string> AppendProcess { get; set; }
    public void CreateFolderIfNotExists(string folderName)
    {
        try
        {
            if (Directory.Exists(folderName))
            {
                AppendProcess("PROCESS:CreateFolderIfNotExists |  Directory.Exists " + folderName);
            }
            else
            {
                Directory.CreateDirectory(folderName);
                AppendProcess("PROCESS:CreateFolderIfNotExists |   Directory.Create " + folderName);
            }
        }
        catch (Exception ex)
        {
            throw new Exception("EXCEPTION:CreateFolderIfNotExists | " + ex.Message);
        }
    }
    /// <summary>
    /// Empties basePath but keeps the folder itself: top-level files are deleted one by one, then
    /// each subdirectory is deleted recursively. basePath must already exist, and a failure partway
    /// leaves the remaining entries in place.
    /// </summary>
    public void DeleteFolderIfContents(string basePath)
    {
        try
        {
            foreach (var file in Directory.GetFiles(basePath))
            {
                File.Delete(file);
            }
            foreach (var directory in Directory.GetDirectories(basePath))
            {
                Directory.Delete(directory, true);
            }
            AppendProcess("PROCESS:DeleteFolderIfContents |   Restore Directory " + basePath);
        }
        catch (Exception ex)
        {
            throw new Exception("EXCEPTION:DeleteFolderIfContents | " + ex.Message);
        }
    }
    /// <summary>
    /// Only checks that the file exists, so an empty or partial file passes; its exception is
    /// thrown directly rather than wrapped.
    /// </summary>
    public void ThrowIfFileNotDownload(string path)
    {
        if (!File.Exists(path))
        {
            throw new Exception("EXCEPTION:ThrowIfFileNotDownload | File not found: " + path);
        }
    }
    /// <summary>
    /// EnsureSuccessStatusCode throws on any non-2xx status before the body is read, and a
    /// zero-length body is rejected before the target file is opened.
    /// </summary>
    private async Task GetFileAsync(HttpClient client, string urladdress, string path, CancellationToken cancellationToken)
    {
        using (HttpResponseMessage response = await client.GetAsync(urladdress, cancellationToken))
        {
            response.EnsureSuccessStatusCode();

            using (Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken))
            {
                if (stream.Length == 0)
                    throw new Exception("EXCEPTION:GetFileAsync |  El archivo está vacío. No se descargó nada.");

                using (var file = File.OpenWrite(path))
                {
                    await stream.CopyToAsync(file, cancellationToken);
                }
            }
        }
    }

    public async Task DownloadFileAsync(string urlPath, string path)
    {
        try
        {
            AppendProcess("PROCESS:DownloadFileAsync |   Iniciando Proceso " + urlPath);
            // The token covers both the request and the copy; after five minutes the pending
            // operation is cancelled and the cancellation exception is wrapped like any other
            // failure.
            var tokensource = new CancellationTokenSource(TimeSpan.FromMinutes(5));
            using (var httpClient = new HttpClient())
            {
                await GetFileAsync(httpClient, urlPath, path, tokensource.Token);
            }
            AppendProcess("PROCESS:DownloadFileAsync |   Proceso Finalizador " + path);
        }
        catch (Exception ex)
        {
            throw new Exception("EXCEPTION:DownloadFileAsync | " + ex.Message);
        }
    }
    /// <summary>
    /// This ExtractToDirectory overload throws if an entry's target file already exists, so
    /// destination must not already hold files with the archive's entry names.
    /// </summary>
    public void ZipFileExtractToDirectory(string sourcepath, string destination)
    {
        try
        {
            ZipFile.ExtractToDirectory(sourcepath, destination);
            AppendProcess("PROCESS:ZipFileExtractToDirectory |  Extract To Directory  " + destination);
        }
        catch (Exception ex)
        {
            throw new Exception("EXCEPTION:ZipFileExtractToDirectory | " + ex.Message);
        }

    }
    /// <summary>
    /// Process.Start returns once the process is launched without waiting for it to exit, so the
    /// success line means started, not finished.
    /// </summary>
    public void ExecuteInstaller(string installerPath)
    {
        try
        {
            Process.Start(installerPath);
            AppendProcess("PROCESS:ExecuteInstaller |  Execute Installer");
        }
        catch (Exception ex)
        {
            throw new Exception("EXCEPTION:ExecuteInstaller | " + ex.Message);
        }
    }


}
