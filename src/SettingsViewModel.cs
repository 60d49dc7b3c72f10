/*
 * Backs the settings page: exposes the data installation path and the auto-close option, and runs
 * the command that moves the data to a new path. The command checks that nothing is running, asks
 * for a folder, validates it and asks for confirmation; ChangeDataInstallationPath then copies the
 * data folders, deletes the originals, saves the new path and starts file checks for installed
 * games. Whatever the outcome, the path property is reloaded from the stored setting at the end.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using App.Views;
using Microsoft.Expression.Interactivity.Core;

public sealed class SettingsViewModel : DependencyObject, INotifyPropertyChanged
{
    private string dataInstallationPath;

    private bool isAutoCloseWhenGameLaunch;

    private PropertyChangedEventHandler handlerPropertyChanged;

    private ICommand dataInstallationPathChangeCommand;

    public SettingsViewModel()
    {
        // Both values go through their property setters, so the path is expanded and the
        // auto-close value is written back to the settings service when it differs from the
        // field's default false.
        this.DataInstallationPath = StringSettings.GetCurrentValue();
        this.IsAutoCloseWhenGameLaunch = LauncherSettingsService.IsAutoCloseWhenGameLaunch;

        this.DataInstallationPathChangeCommand =
            new ActionCommand(this.ExecuteDataInstallationPathChangeCommand);
    }

    /// <summary>
    /// Subscribes without a lock: the combined list is swapped in only if the field still holds the
    /// snapshot it was built from, otherwise the loop retries.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler handlerPropertyChanged = this.handlerPropertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = handlerPropertyChanged;
                PropertyChangedEventHandler combined =
                    (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                handlerPropertyChanged =
                    System.Threading.Interlocked.CompareExchange(
                        ref this.handlerPropertyChanged,
                        combined,
                        comparand);
            }
            while ((object)handlerPropertyChanged != (object)comparand);
        }

        remove
        {
            PropertyChangedEventHandler handlerPropertyChanged = this.handlerPropertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = handlerPropertyChanged;
                PropertyChangedEventHandler remaining =
                    (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                handlerPropertyChanged =
                    System.Threading.Interlocked.CompareExchange(
                        ref this.handlerPropertyChanged,
                        remaining,
                        comparand);
            }
            while ((object)handlerPropertyChanged != (object)comparand);
        }
    }

    public string DataInstallationPath
    {
        get
        {
            return this.dataInstallationPath;
        }

        set
        {
            // The early return compares the incoming text before expansion while the field holds
            // the expanded form; a value such as %TEMP%\Data is stored as the full path it expands
            // to.
            if (value == this.dataInstallationPath)
            {
                return;
            }

            this.dataInstallationPath =
                Environment.ExpandEnvironmentVariables(value);
            this.OnPropertyChanged("DataInstallationPath");
        }
    }

    public ICommand DataInstallationPathChangeCommand
    {
        get
        {
            return this.dataInstallationPathChangeCommand;
        }

        private set
        {
            this.dataInstallationPathChangeCommand = value;
        }
    }

    public bool IsAutoCloseWhenGameLaunch
    {
        get
        {
            return this.isAutoCloseWhenGameLaunch;
        }

        set
        {
            if (value == this.isAutoCloseWhenGameLaunch)
            {
                return;
            }

            this.isAutoCloseWhenGameLaunch = value;
            // Each real change is persisted to the settings service at once, before listeners are
            // notified.
            LauncherSettingsService.IsAutoCloseWhenGameLaunch = value;
            this.OnPropertyChanged("IsAutoCloseWhenGameLaunch");
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handlerPropertyChanged = this.handlerPropertyChanged;
        if (handlerPropertyChanged == null)
        {
            return;
        }

        handlerPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The checks run in order and stop at the first one that fails: running tasks, then a game
    /// with locked children, then a running game. Only after all of them pass is the folder
    /// picker shown.
    /// </summary>
    private void ExecuteDataInstallationPathChangeCommand()
    {
        if (TaskManager.GetInstance().GetTasks().CountActiveJobs() > 0)
        {
            AppServices.GetDialogs().ShowMessage(
                ResourceStrings.Get(-2135216695),
                "You cannot change the installation path while the server is running!",
                null,
                ResourceStrings.Get(-2135200687),
                false);
            return;
        }

        // Both game checks scan the whole game list and report only the first match.
        var game = LauncherSettingsService.Instance.GetGames().FirstOrDefault(a => a.HasLockedChildren());
        if (game != null)
        {
            AppServices.GetDialogs().ShowMessage(
                ResourceStrings.Get(-2135216821),
                $"You cannot change the installation path while the {game.Title} is running!",
                null,
                ResourceStrings.Get(-2135200687),
                false);
            return;
        }

        var runningGame = LauncherSettingsService.Instance.GetGames().FirstOrDefault(a => a.IsRunning());
        if (runningGame != null)
        {
            AppServices.GetDialogs().ShowMessage(
                ResourceStrings.Get(-2135216856),
                $"You cannot change the installation path while the {runningGame.Title} is running!",
                null,
                ResourceStrings.Get(-2135200687),
                false);
            return;
        }

        var folderBrowser = new PathPicker();

        if (folderBrowser.ShowDialog())
        {
            // Normalising to a full path with one trailing separator lets the prefix test below
            // refuse the current folder and anything under it; picking D:\Games gives D:\Games\.
            var folder = Path.GetFullPath(folderBrowser.FileName);
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }

            var currentDataInstallationPath = this.DataInstallationPath;
            // With the current path C:\Data\, choosing C:\Data\Sub gives C:\Data\Sub\, which
            // starts with it and is refused.
            if (folder.StartsWith(currentDataInstallationPath))
            {
                AppServices.GetDialogs().ShowMessage(
                    ResourceStrings.Get(-2135216415),
                    "New installation path cannot be a subfolder of the existing installation folder!",
                    null,
                    ResourceStrings.Get(-2135200687),
                    false);
                return;
            }

            // The data always goes into a fixed subfolder of the chosen folder, so this equality
            // test catches picking the folder whose fixed subfolder is already the current path.
            folder = Path.Combine(folder, ResourceStrings.Get(-2135216454)) + Path.DirectorySeparatorChar;
            if (folder.Equals(currentDataInstallationPath))
            {
                AppServices.GetDialogs().ShowMessage(
                    ResourceStrings.Get(-2135216415),
                    "Selected folder is already a default installation folder!",
                    null,
                    ResourceStrings.Get(-2135200687),
                    false);
                return;
            }

            // Only an existing folder in which GetRelativeFiles finds at least one entry blocks
            // the move; a missing or empty folder is accepted.
            if (Directory.Exists(folder) && FileSystemHelper.GetRelativeFiles(folder, true).Any())
            {
                // the target folder exists and not empty
                AppServices.GetDialogs().ShowMessage(
                    ResourceStrings.Get(-2135216609),
                    $"The selected folder is not empty and cannot be used as the new installation folder.{Environment.NewLine}" +
                    $"Folder: {folder}",
                    null,
                    ResourceStrings.Get(-2135200687),
                    false);
                return;
            }

            AppServices.GetDialogs().ShowDialog(
                ResourceStrings.Get(-2135216150),
                $"Are you sure you want to change data installation path to:{Environment.NewLine}{folder}?" +
                Environment.NewLine                   +
                Environment.NewLine                   +
                "The current data will be moved to the new destination." +
                Environment.NewLine                   +
                Environment.NewLine                   +
                "Any custom titles with their data (if any installed) will be placed in the same folder as ACE.",
                () =>
                {
                    // The move runs only on confirmation, dispatched to the UI thread; the cancel
                    // action does nothing.
                    AppServices.GetDispatcher().InvokeOnUiThread(() => this.ChangeDataInstallationPath(folder));
                },
                () => { },
                LocalizedStrings.LocalizedText97(),
                LocalizedStrings.LocalizedText09());
        }
    }

    private void ChangeDataInstallationPath(string newPath)
    {
        // The current path is read once, before anything changes, and both roots get the same two
        // suffixes, giving two source and two target folders.
        var currentDataInstallationPath = this.DataInstallationPath;
        var newInstallDataPath = newPath + ResourceStrings.Get(-2135201588);
        var newInstallDataPathOld = newPath + ResourceStrings.Get(-2135197923);
        var currentDataInstallationPathCurrent = currentDataInstallationPath + ResourceStrings.Get(-2135201588);
        var currentDataInstallationPathOld = currentDataInstallationPath + ResourceStrings.Get(-2135197923);

        // Both copies finish before any deletion, so a failed copy leaves the originals in place
        // and the catch below removes the partial copies.
        try
        {
            // firstly copy the folders to the new location
            FileSystemHelper.CopyDirectory(currentDataInstallationPathCurrent, newInstallDataPath, true);
            FileSystemHelper.CopyDirectory(currentDataInstallationPathOld, newInstallDataPathOld, true);

            // delete the folders at the old location (restore them on failure)
            try
            {
                FileSystemHelper.DeleteDirectoryTree(currentDataInstallationPathCurrent);
            }
            catch (Exception)
            {
                // Copies the new copy back to the original location, then rethrows so the outer
                // catch removes the new folders and reports the error.
                FileSystemHelper.CopyDirectory(newInstallDataPath, currentDataInstallationPathCurrent, false);
                throw;
            }

            try
            {
                // Only if both deletions succeed does execution reach the save of the new path
                // below.
                FileSystemHelper.DeleteDirectoryTree(currentDataInstallationPathOld);
            }
            catch (Exception)
            {
                // By now the first original is already deleted, so both folders are copied back
                // from the new location before rethrowing.
                FileSystemHelper.CopyDirectory(newInstallDataPath, currentDataInstallationPathCurrent, false);
                FileSystemHelper.CopyDirectory(newInstallDataPathOld, currentDataInstallationPathOld, false);
                throw;
            }

            // save the folder
            LauncherSettingsService.SetDataFolderPath(newPath);

            // delete the current folder
            FileSystemHelper.DeleteEmptyDirectory(currentDataInstallationPath);

            // ToList snapshots the games with an installed version; each is queued through
            // RunInBackground with its own captured game.
            foreach (var game in LauncherSettingsService.Instance.GetGames().Where(a => a.VersionInstalled.HasValue).ToList())
            {
                AppServices.GetDispatcher().RunInBackground(() => GameInstallManager.CheckGameFiles(game, false));
            }

            AppServices.GetDialogs().ShowMessage(
                ResourceStrings.Get(-2135216199),
                "The installation path was successfully changed. If you have any custom titles installed then you need to re-install GameApi for them (via the launcher title actions).",
                null,
                ResourceStrings.Get(-2135200687),
                false);
        }
        catch (Exception ex)
        {
            // Any failure in the try block lands here: the new copies are removed, the new root
            // too if left empty, and the error is logged at Error level with LogException's
            // formatted details before the user is told.
            FileSystemHelper.DeleteDirectoryTree(newInstallDataPath);
            FileSystemHelper.DeleteDirectoryTree(newInstallDataPathOld);
            FileSystemHelper.DeleteEmptyDirectory(newPath);
            var message = ResourceStrings.Get(-2135216270);
            AppServices.GetLogger().LogException(ex, message);

            AppServices.GetDialogs().ShowMessage(
                message,
                ResourceStrings.Get(-2135216363) + ex.Message,
                () => { },
                ResourceStrings.Get(-2135216324),
                false);
        }

        // Runs after both success and failure, so the property shows whatever path the settings
        // now hold; PropertyChanged fires only if that differs.
        this.DataInstallationPath = StringSettings.GetCurrentValue();
    }
}
