using System.Diagnostics;
using System.IO;
using App.Views;

/// <summary>
/// The launcher's own update. The build named by the server address is downloaded and started with
/// the copy command and this build's path; once this copy has exited it copies itself over this
/// build (CopyAndLaunch) and starts it with the reset command and its own path, and the restarted
/// build deletes the download (DeleteFileAndReset). The address of the last downloaded build is
/// remembered, so the same address is not downloaded again.
/// </summary>
internal static class SetupLauncher
{
    private const string UpdateFileName = "LauncherUpdate.exe";

    private static string GetAddressFilePath()
    {
        return Path.Combine(ResourceKeys.DataFolder, "LauncherAddress.txt");
    }

    /// <summary>
    /// Queues the download of the build at address; the job returned is already Complete when that
    /// build is the one in use.
    /// </summary>
    public static DownloadJob StartDownload(string address)
    {
        var addressFile = GetAddressFilePath();
        if (File.Exists(addressFile) && FileSystemHelper.ReadAllTextUtf8(addressFile) == address)
        {
            var done = new DownloadJob(null, "Launcher update", address, null, null, null, null, null);
            done.Status = DownloadState.Complete;
            return done;
        }

        return TaskManager.GetInstance().CreateTask(
            null,
            "Launcher update",
            address,
            UpdateFileName,
            null,
            package =>
            {
                AppServices.GetLogger().Log("Launcher update downloaded: " + package.FilePath, LogLevel.Info);
                FileSystemHelper.WriteAllTextSafe(addressFile, address);
                Launch(package.FilePath, ResourceStrings.Get(-2135213785), FileSystemHelper.GetEntryAssemblyPath());
                AppServices.GetDialogs().ShutdownApplication();
            },
            null,
            null);
    }

    /// <summary>
    /// Runs in the downloaded build: copies it over the launcher at path and starts that one with
    /// the reset command, naming this file for deletion.
    /// </summary>
    public static void CopyAndLaunch(string path)
    {
        var self = FileSystemHelper.GetEntryAssemblyPath();
        FileSystemHelper.CopyFileSafe(self, path, true);
        Launch(path, ResourceStrings.Get(-2135213769), self);
    }

    /// <summary>
    /// Runs in the updated launcher: deletes the downloaded build at path and the folder it leaves
    /// empty.
    /// </summary>
    public static void DeleteFileAndReset(string path)
    {
        FileSystemHelper.DeleteFileSafe(path);
        FileSystemHelper.DeleteEmptyDirectory(Path.GetDirectoryName(path));
    }

    private static void Launch(string fileName, string command, string path)
    {
        AppServices.GetLogger().Log("Starting " + fileName + " " + command, LogLevel.Info);
        Process.Start(new ProcessStartInfo(fileName, command + " \"" + path + "\""));
    }
}
