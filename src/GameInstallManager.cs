/*
 * Manages the full lifecycle of a game install held in a ProductInstall: installing or updating
 * from packages in a local cache, patching one package version into another, checking files
 * against zip CRCs, repairing, launching and uninstalling. Most public actions take the game's
 * lock through AcquireLock, call RefreshStatus to derive Status from VersionInstalled and the
 * install marker, and then choose a path. Downloads go through TaskManager.CreateTask, whose
 * completion callbacks re-enter InstallPackage, RepairGame or ApplyPatchAndInstall. InstallPackage
 * sets the install marker before it touches files, and HasValidationErrors sets it on any failed
 * check; only a finished install or a clean check clears it, so an interrupted job reads as
 * Corrupt later. Every dialog is posted to the UI thread through the dispatcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using App.Views;
using BelnoFen.Launcher.Core.Services;
using Ionic.Crc;
using Ionic.Zip;
using Ionic.Zlib;

public static partial class GameInstallManager
{
    /// <summary>
    /// Checks the installed files against the cached package of the installed version and returns
    /// true when problems were found. It does nothing, and returns false, unless IsHidden returns
    /// true and the refreshed status is Installed or Corrupt. A problem dialog is always queued; a
    /// success dialog is queued only when showResult is set.
    /// </summary>
    public static bool CheckGameFiles(ProductInstall game, bool showResult)
    {
        if (!game.IsHidden())
        {
            return false;
        }

        using (game.AcquireLock(ResourceStrings.Get(-2135211507)))
        {
            // An unforced refresh recomputes Status only when it is NotInstalled or Installed. A
            // game that is downloading, installing or checking keeps that state, so the check
            // below turns it away.
            RefreshStatus(game, false);
            if (game.Status != InstallState.Installed
                && game.Status != InstallState.Corrupt)
            {
                return false;
            }

            bool hasErrors = HasValidationErrors(game);
            if (!hasErrors)
            {
                // The global rechecking flag is cleared only when no game at all still has an
                // install marker. One corrupt game elsewhere keeps the flag set.
                if (LauncherSettingsService.Instance.GetGames().All(g => !g.HasInstallMarker()))
                {
                    LauncherSettingsService.SetRecheckingRequired(false);
                }
            }

            // HasValidationErrors has just set or cleared the marker. A forced refresh rebuilds
            // Status from that marker and VersionInstalled, whatever state the game is in now.
            RefreshStatus(game, true);

            AppServices.GetDispatcher().InvokeOnUiThread(
                () =>
                {
                    if (hasErrors)
                    {
                        AppServices.GetDialogs().ShowMessage(
                            LocalizedStrings.LocalizedText44(),
                            string.Format(LocalizedStrings.LocalizedText43(), game.Title),
                            null,
                            ResourceStrings.Get(-2135200687),
                            false);
                        return;
                    }

                    if (showResult)
                    {
                        AppServices.GetDialogs().ShowMessage(
                            LocalizedStrings.LocalizedText50(),
                            string.Format(LocalizedStrings.LocalizedText49(), game.Title),
                            null,
                            ResourceStrings.Get(-2135200687),
                            false);
                    }
                });

            // The dialog above is only queued, so the caller may get this result before the dialog
            // appears.
            return hasErrors;
        }
    }

    /// <summary>
    /// Writes a zip into the temp folder, named from the install tag and the current time. It holds
    /// the top-level files of three directories and one optional file from a platform subfolder,
    /// and is saved before a process is started on the UI thread with the archive path in its
    /// arguments.
    /// </summary>
    public static void CreateDebugDump(ProductInstall game)
    {
        string archivePath =
            Path.Combine(
                Path.GetTempPath(),
                string.Format(
                    ResourceStrings.Get(-2135211503),
                    game.GetInstallTag(),
                    DateTime.Now.ToString(ResourceStrings.Get(-2135201150))));

        using (var zip = new ZipFile(archivePath) { CompressionLevel = CompressionLevel.BestCompression })
        {
            AddFilesToZip(
                Path.Combine(game.GetInstallDirectory(), ResourceStrings.Get(-2135211459)),
                zip,
                ResourceStrings.Get(-2135211062),
                null);

            AddFilesToZip(
                game.EnsureInstallDirectory(),
                zip,
                ResourceStrings.Get(-2135211066),
                null);

            // Only this call filters by a search pattern. The other calls add every top-level file
            // of their directory.
            AddFilesToZip(
                game.GetInstallDirectory(),
                zip,
                ResourceStrings.Get(-2135211050),
                ResourceStrings.Get(-2135211040));

            // Takes the first subdirectory of the game directory whose path ends with the given
            // suffix. When none matches, FirstOrDefault yields null and the extra file is skipped.
            // Directory.GetDirectories throws when the game directory itself does not exist.
            string platformDirectory = Directory.GetDirectories(game.GetGameDirectory())
                                                .FirstOrDefault(d => d.EndsWith(ResourceStrings.Get(-2135208146)));
            if (platformDirectory != null)
            {
                string filePath = Path.Combine(platformDirectory, ResourceStrings.Get(-2135211012));
                if (File.Exists(filePath))
                {
                    zip.AddFile(filePath, ResourceStrings.Get(-2135211062));
                }
            }

            // DotNetZip writes the archive to disk on Save, so the path handed to the process
            // below names a finished file.
            zip.Save();
        }

        AppServices.GetDispatcher().InvokeOnUiThread(
            () => Process.Start(
                ResourceStrings.Get(-2135211678),
                ResourceStrings.Get(-2135211657) + archivePath + ResourceStrings.Get(-2135201737)));
    }

    public static void ShowModList(ProductInstall game)
    {
        // Only raises the request on the game object; some other code shows the list.
        game.RaiseModListRequested();
    }

    /// <summary>
    /// Brings a game to its target version. Children are updated first. A child whose parent is not
    /// usable sends the update to the parent instead. The order of choices is: a cached full
    /// package, then a patch from the other channel's cached package, then a download of the full
    /// package.
    /// </summary>
    public static void UpdateGame(ProductInstall game, bool preferExperimental, bool allowPatch)
    {
        if (!game.IsHidden())
        {
            return;
        }

        var childEntry = game as ChildEntry;
        if (childEntry != null)
        {
            ProductInstall parent = childEntry.GetParent();
            // A child always follows its parent's channel preference, whatever was passed in.
            preferExperimental = parent.PrefersExperimental();
            if (parent.Status != InstallState.Installed)
            {
                if (parent.Status == InstallState.NotInstalled
                    || parent.Status == InstallState.Corrupt)
                {
                    // The parent sets its own Status to Checking before it recurses into its
                    // children. This child then sees Checking rather than NotInstalled or Corrupt,
                    // so it does not bounce back to the parent again.
                    UpdateGame(parent, preferExperimental, true);
                    return;
                }

                if (parent.Status != InstallState.Installing)
                {
                    parent.HasLockedChildren();
                }
            }
        }

        // Status is set before the children loop and before the lock is taken, so a child update
        // that reads its parent sees Checking.
        game.Status = InstallState.Checking;
        // Each child runs a full UpdateGame, with patching allowed, before this game takes its own
        // lock.
        foreach (ProductInstall child in game.GetChildren())
        {
            UpdateGame(child, preferExperimental, true);
        }

        using (game.AcquireLock(ResourceStrings.Get(-2135211129)))
        {
            game.SetPrefersExperimental(preferExperimental);

            string packagePath;
            try
            {
                // GetTargetVersion().Value throws when no target version exists. That case, and
                // any failure building the path, shows a message worded for the experimental or
                // the stable channel.
                packagePath = GetPackagePath(game, game.GetTargetVersion().Value);
            }
            catch (Exception)
            {
                AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDialogs().ShowMessage(
                        LocalizedStrings.LocalizedText57(),
                        preferExperimental
                            ? string.Format(LocalizedStrings.LocalizedText55(), game.Title)
                            : string.Format(LocalizedStrings.LocalizedText56(), game.Title),
                        null,
                        ResourceStrings.Get(-2135200687),
                        false));
                return;
            }

            // A valid full package of the target version is already cached, so it is installed
            // without a download.
            if (ArchiveHelper.IsValidZipArchive(packagePath))
            {
                InstallPackage(game, InstallState.Installing);
                return;
            }

            if (allowPatch)
            {
                // Patch case: the target is the experimental release and the stable package is
                // cached. For example, with stable 1.2 cached and experimental 1.3 as target, the
                // update patches 1.2 into 1.3.
                if (game.GetTargetVersion() == game.VersionLatestExperimental
                    && game.VersionLatestExperimental != game.VersionLatestStable
                    && game.VersionLatestStable.HasValue
                    && ArchiveHelper.IsValidZipArchive(GetPackagePath(game, game.VersionLatestStable.Value)))
                {
                    UpdateToVersion(game, game.VersionLatestStable.Value, game.GetTargetVersion().Value);
                    return;
                }

                // The mirror case: the stable release is the target and the experimental package
                // is cached, so the update patches from experimental to stable.
                if (game.GetTargetVersion() == game.VersionLatestStable
                    && game.VersionLatestExperimental != game.VersionLatestStable
                    && game.VersionLatestExperimental.HasValue
                    && ArchiveHelper.IsValidZipArchive(GetPackagePath(game, game.VersionLatestExperimental.Value)))
                {
                    UpdateToVersion(game, game.VersionLatestExperimental.Value, game.GetTargetVersion().Value);
                    return;
                }
            }

            // A target version equal to the default value is treated as no release to install, and
            // only a dialog is shown.
            if (game.GetTargetVersion().Value == default(ReleaseVersion))
            {
                AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDialogs().ShowDialog(
                        ResourceStrings.Get(-2135211293) + game.Title,
                        ResourceStrings.Get(-2135211275),
                        () => { },
                        null,
                        LocalizedStrings.LocalizedText14(),
                        ResourceStrings.Get(-2135200547)));
                return;
            }

            string status = string.Format(LocalizedStrings.LocalizedText12(), game.Title, game.GetTargetVersion());
            game.Status = InstallState.Downloading;

            // The URL is built from the latest version of the preferred channel, falling back to
            // stable when experimental has no value. The file is saved under the name taken from
            // packagePath.
            ReleaseVersion? downloadVersion = game.PrefersExperimental()
                                                  ? game.VersionLatestExperimental
                                                  : game.VersionLatestStable;

            // The four lambdas receive progress updates, completion, failure or cancellation, and
            // active or paused changes, in that order.
            TaskManager.GetInstance().CreateTask(
                game,
                status,
                UrlFactory.BuildPackageUrl(game.GetRevision(), (downloadVersion ?? game.VersionLatestStable).Value),
                Path.GetFileName(packagePath),
                progress => game.Progress = progress,
                package =>
                {
                    AppServices.GetLogger().Log(ResourceStrings.Get(-2135211419) + package, LogLevel.Info);
                    // Completion installs the newly cached package of the target version.
                    InstallPackage(game, InstallState.Installing);
                },
                package =>
                {
                    AppServices.GetLogger().Log(ResourceStrings.Get(-2135211809) + package, LogLevel.Info);
                    // A failed or cancelled download both put the game back to NotInstalled.
                    game.Status = InstallState.NotInstalled;
                    // A failure notice is shown only when the download failed; a cancelled one
                    // ends without a message.
                    if (package.Result != ResultState.Failed)
                    {
                        return;
                    }

                    AppServices.GetDispatcher().InvokeOnUiThread(
                        () => AppServices.GetDialogs().ShowMessage(
                            LocalizedStrings.LocalizedText30(),
                            string.Format(LocalizedStrings.LocalizedText28(), game.Title),
                            null,
                            ResourceStrings.Get(-2135200687),
                            false));
                },
                isActive => game.Status = isActive ? InstallState.Downloading : InstallState.DownloadingPaused);
        }
    }

    public static void OpenGameFolder(ProductInstall game)
    {
        // Unlike the subfolder openers, this one does not check the install status; it only
        // requires the directory to exist.
        string path = Path.Combine(game.GetGameDirectory(), string.Empty);
        if (Directory.Exists(path))
        {
            Process.Start(path);
        }
    }

    public static void OpenLogsFolder(ProductInstall game)
    {
        // Each Open…Folder opener goes through OpenSubfolder. That opens the named folder under
        // the install directory only when the game is Installed, and creates the folder first if
        // needed.
        OpenSubfolder(game, game.GetInstallDirectory(), ResourceStrings.Get(-2135211459));
    }

    public static void OpenModsFolder(ProductInstall game)
    {
        OpenSubfolder(game, game.GetInstallDirectory(), ResourceStrings.Get(-2135209329));
    }

    public static void OpenSavesFolder(ProductInstall game)
    {
        OpenSubfolder(game, game.GetInstallDirectory(), ResourceStrings.Get(-2135211116));
    }

    public static void OpenScreenshotsFolder(ProductInstall game)
    {
        OpenSubfolder(game, game.GetInstallDirectory(), ResourceStrings.Get(-2135211104));
    }

    public static void OpenStorePage(ProductInstall game)
    {
        // The fixed page is opened only when the refreshed status is anything other than
        // Installed.
        RefreshStatus(game, false);
        if (game.Status == InstallState.Installed)
        {
            return;
        }

        Process.Start(ResourceStrings.Get(-2135211082));
    }

    /// <summary>
    /// Derives Status: a VersionInstalled value means Installed, or Corrupt while the install
    /// marker is set; no value means NotInstalled. Without force, only NotInstalled and Installed
    /// are recomputed. For example, a game in Corrupt or Downloading with force false keeps its
    /// state.
    /// </summary>
    public static void RefreshStatus(ProductInstall game, bool force)
    {
        if (!force
            && game.Status != InstallState.NotInstalled
            && game.Status != InstallState.Installed)
        {
            return;
        }

        if (game.VersionInstalled.HasValue)
        {
            game.Status = game.HasInstallMarker() ? InstallState.Corrupt : InstallState.Installed;
            return;
        }

        game.Status = InstallState.NotInstalled;
    }

    public static void RepairGame(ProductInstall game, bool afterDownload)
    {
        if (!game.IsHidden())
        {
            return;
        }

        // Repair runs under the same per-game lock as update, launch and remove.
        using (game.AcquireLock(ResourceStrings.Get(-2135211158)))
        {
            RefreshStatus(game, false);
            // A repair asked for while the game is downloading, installing or not installed is
            // left alone; after this update's own download the status still reads Downloading.
            if (!afterDownload
                && game.Status != InstallState.Installed
                && game.Status != InstallState.Corrupt)
            {
                return;
            }

            // HasValidationErrors ends with a forced refresh, so the next check sees the real
            // Installed, Corrupt or NotInstalled state rather than Checking.
            if (!HasValidationErrors(game))
            {
                return;
            }

            // When afterDownload skipped the first check, this one still stops the repair if
            // validation found no installed version; the forced refresh then gives NotInstalled.
            if (game.Status != InstallState.Installed
                && game.Status != InstallState.Corrupt)
            {
                return;
            }

            string packagePath;
            if (!game.VersionInstalled.HasValue)
            {
                packagePath = GetPackagePath(game, game.GetTargetVersion().Value);
                if (ArchiveHelper.IsValidZipArchive(packagePath))
                {
                    InstallPackage(game, InstallState.Installing);
                    return;
                }
            }

            // The package of the installed version is cached, so the same version is reinstalled
            // in Repair mode on a background job.
            packagePath = GetPackagePath(game, game.VersionInstalled.Value);
            if (ArchiveHelper.IsValidZipArchive(packagePath))
            {
                // Repair is queued in the background, not run inside the lock held by this method.
                AppServices.GetDispatcher().RunInBackground(
                    () =>
                    {
                        game.Status = InstallState.Repair;
                        InstallPackage(game, InstallState.Repair);
                    });
                return;
            }

            // Otherwise a cached package of the target version is installed in full, as an update.
            packagePath = GetPackagePath(game, game.GetTargetVersion().Value);
            if (ArchiveHelper.IsValidZipArchive(packagePath))
            {
                InstallPackage(game, InstallState.Updating);
                return;
            }

            // After this repair's own download there is still no usable package. The game is
            // marked and refreshed to Corrupt and no further download is started, which keeps the
            // repair from looping.
            if (afterDownload)
            {
                AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDialogs().ShowMessage(
                        LocalizedStrings.LocalizedText40(),
                        string.Format(LocalizedStrings.LocalizedText39(), game.Title),
                        null,
                        ResourceStrings.Get(-2135200687),
                        false));
                game.SetInstallMarker(true);
                RefreshStatus(game, true);
                return;
            }

            game.Status = InstallState.Downloading;
            string status = string.Format(LocalizedStrings.LocalizedText12(), game.Title, game.GetTargetVersion());

            ReleaseVersion? downloadVersion = game.PrefersExperimental()
                                                  ? game.VersionLatestExperimental
                                                  : game.VersionLatestStable;

            TaskManager.GetInstance().CreateTask(
                game,
                status,
                UrlFactory.BuildPackageUrl(game.GetRevision(), (downloadVersion ?? game.VersionLatestStable).Value),
                Path.GetFileName(packagePath),
                progress => game.Progress = progress,
                package =>
                {
                    AppServices.GetLogger().Log(ResourceStrings.Get(-2135208134) + package, LogLevel.Info);
                    // Completion re-enters RepairGame with afterDownload set, so it now finds the
                    // downloaded package or stops at the branch above.
                    RepairGame(game, true);
                },
                package =>
                {
                    AppServices.GetLogger().Log(ResourceStrings.Get(-2135211809) + package, LogLevel.Info);
                    // A failed or cancelled repair download leaves the marker set, so the game
                    // reads as Corrupt.
                    game.SetInstallMarker(true);
                    RefreshStatus(game, true);
                    if (package.Result != ResultState.Failed)
                    {
                        return;
                    }

                    AppServices.GetDispatcher().InvokeOnUiThread(
                        () => AppServices.GetDialogs().ShowMessage(
                            LocalizedStrings.LocalizedText30(),
                            string.Format(LocalizedStrings.LocalizedText28(), game.Title),
                            null,
                            ResourceStrings.Get(-2135200687),
                            false));
                },
                isActive => game.Status = isActive ? InstallState.Downloading : InstallState.DownloadingPaused);
        }
    }

    /// <summary>
    /// Starts the game's executable, or brings a running instance to the front. Launch needs the
    /// game Installed and each child either Installed or NotInstalled.
    /// </summary>
    public static void LaunchGame(ProductInstall game, bool isRetry)
    {
        using (game.AcquireLock(ResourceStrings.Get(-2135211163)))
        {
            Process runningProcess = game.GetProcess();
            // An instance is still running. If it started less than 10 seconds ago it is only
            // brought to the front; otherwise the user is also offered to end it and start again.
            if (runningProcess != null && !runningProcess.HasExited)
            {
                ProcessExtensions.BringWindowToFront(runningProcess);
                if (DateTime.Now - runningProcess.StartTime < TimeSpan.FromSeconds(10d))
                {
                    return;
                }

                // The dialog is posted rather than shown inline. Its second callback kills the old
                // process with its child processes and calls LaunchGame again, which takes the
                // lock anew.
                AppServices.GetDispatcher().RunInBackground(
                    () => AppServices.GetDispatcher().InvokeOnUiThread(
                        () => AppServices.GetDialogs().ShowDialog(
                            ResourceStrings.Get(-2135211914),
                            game.Title
                            + ResourceStrings.Get(-2135212008)
                            + Environment.NewLine
                            + ResourceStrings.Get(-2135211972),
                            () => { },
                            () =>
                            {
                                ProcessExtensions.KillWithChildProcesses(runningProcess);
                                LaunchGame(game, false);
                            },
                            ResourceStrings.Get(-2135200547),
                            ResourceStrings.Get(-2135211525))));
                return;
            }

            // Unforced refreshes leave transient states such as Downloading in place, so those
            // block the launch below.
            RefreshStatus(game, false);
            foreach (ProductInstall child in game.GetChildren())
            {
                RefreshStatus(child, false);
            }

            if (game.Status != InstallState.Installed
                || game.GetChildren().Any(
                    child => child.Status != InstallState.Installed
                             && child.Status != InstallState.NotInstalled))
            {
                AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDialogs().ShowMessage(
                        ResourceStrings.Get(-2135211782) + game.Title,
                        ResourceStrings.Get(-2135211896),
                        null,
                        ResourceStrings.Get(-2135200687),
                        false));
                return;
            }

            // The executable is missing: VerifyMasterToken runs, and when it reports valid,
            // LaunchGame is tried once more after a 150 ms pause. A retry that still finds no
            // executable stops silently, so the loop ends.
            if (!game.IsExecutablePresent())
            {
                if (isRetry)
                {
                    return;
                }

                VerifyMasterToken(
                    game,
                    isValid =>
                    {
                        if (!isValid)
                        {
                            return;
                        }

                        AppServices.GetDispatcher().RunInBackground(
                            () =>
                            {
                                Thread.Sleep(150);
                                AppServices.GetDispatcher().InvokeOnUiThread(() => LaunchGame(game, true));
                            });
                    });
                return;
            }

            string workingDirectory = game.GetGameDirectory();
            string executablePath = game.GetExecutablePath();
            // A null executable path is logged, and a file check with a result dialog is queued in
            // the background.
            if (executablePath == null)
            {
                AppServices.GetLogger().Log(
                    ResourceStrings.Get(-2135211147) + game + ResourceStrings.Get(-2135211233),
                    LogLevel.Error);
                AppServices.GetDispatcher().RunInBackground(() => CheckGameFiles(game, true));
                return;
            }

            var process = new Process();
            process.StartInfo = new ProcessStartInfo(executablePath);
            process.StartInfo.WorkingDirectory = workingDirectory;
            // With UseShellExecute off, the executable is started directly with the game directory
            // as its working directory.
            process.StartInfo.UseShellExecute = false;

            // An optional arguments file in the game directory has two placeholders replaced: the
            // working directory and the current time, in the same format string the debug dump
            // name uses.
            string argumentsFilePath = Path.Combine(workingDirectory, ResourceStrings.Get(-2135211219));
            if (File.Exists(argumentsFilePath))
            {
                string arguments = FileSystemHelper.ReadAllTextUtf8(argumentsFilePath);
                arguments = arguments.Replace(ResourceStrings.Get(-2135211214), workingDirectory);
                arguments = arguments.Replace(
                    ResourceStrings.Get(-2135210801),
                    DateTime.Now.ToString(ResourceStrings.Get(-2135201150)));
                process.StartInfo.Arguments = arguments;
            }

            string extraArgumentsFilePath = Path.Combine(game.GetInstallDirectory(), ResourceStrings.Get(-2135210790));
            if (File.Exists(extraArgumentsFilePath))
            {
                string extraArguments = FileSystemHelper.ReadAllTextUtf8(extraArgumentsFilePath);
                // Extra arguments from the install directory are appended after a separator. They
                // still apply when no arguments file exists, because Arguments then starts empty.
                process.StartInfo.Arguments += ResourceStrings.Get(-2135201498) + extraArguments;
            }

            // A fixed suffix is always appended last.
            process.StartInfo.Arguments += ResourceStrings.Get(-2135210784);
            process.Start();
            // The process is stored so the next LaunchGame call can find it still running.
            game.SetProcess(process);

            if (LauncherSettingsService.IsAutoCloseWhenGameLaunch)
            {
                AppServices.GetDialogs().ShutdownApplication();
            }
        }
    }

    /// <summary>
    /// Children are removed first, each under its own lock, before the parent's lock is taken. Only
    /// a game whose refreshed status is Installed or Corrupt is uninstalled.
    /// </summary>
    public static void RemoveGame(ProductInstall game)
    {
        foreach (ProductInstall child in game.GetChildren())
        {
            RemoveGame(child);
        }

        using (game.AcquireLock(ResourceStrings.Get(-2135210870)))
        {
            RefreshStatus(game, false);
            if (game.Status != InstallState.Installed
                && game.Status != InstallState.Corrupt)
            {
                return;
            }

            Uninstall(game);
        }
    }

    /// <summary>
    /// For a child, the parent and every other sibling are checked quietly, then the child itself
    /// with the up-to-date message. For a top-level game, its children are checked quietly, then
    /// the game. Quiet only hides the up-to-date message; CheckForUpdate still shows its
    /// not-installed message.
    /// </summary>
    public static void CheckForUpdates(ProductInstall game)
    {
        if (!game.IsHidden())
        {
            return;
        }

        var childEntry = game as ChildEntry;
        if (childEntry != null)
        {
            CheckForUpdate(childEntry.GetParent(), false);
            foreach (ProductInstall sibling in childEntry.GetParent().GetChildren())
            {
                if (!ReferenceEquals(childEntry, sibling))
                {
                    CheckForUpdate(sibling, false);
                }
            }
        }
        else
        {
            foreach (ProductInstall child in game.GetChildren())
            {
                CheckForUpdate(child, false);
            }
        }

        CheckForUpdate(game, true);
    }

    /// <summary>
    /// Adds only the top-level files of a directory, never subfolders. A missing directory adds
    /// nothing, and a null or empty pattern means every file.
    /// </summary>
    private static void AddFilesToZip(string directory, ZipFile zip, string directoryInArchive, string searchPattern)
    {
        if (!Directory.Exists(directory))
        {
            return;
        }

        var files =
            string.IsNullOrEmpty(searchPattern)
                ? Directory.GetFiles(directory)
                : Directory.GetFiles(directory, searchPattern, SearchOption.TopDirectoryOnly);

        foreach (var file in files)
        {
            zip.AddFile(file, directoryInArchive);
        }
    }

    /// <summary>
    /// Builds the package for toVersion from the cached package for fromVersion plus a cached
    /// patch, and returns false when any step fails. On success the patch is deleted, and so is the
    /// old package unless it is a latest-channel package.
    /// </summary>
    private static bool ApplyPatch(ProductInstall game, ReleaseVersion fromVersion, ReleaseVersion toVersion)
    {
        game.Status = InstallState.Patching;
        game.Progress = 0;

        string patchPath = GetPatchPath(game, fromVersion, toVersion);
        string currentPackagePath = GetPackagePath(game, fromVersion);
        string newPackagePath = GetPackagePath(game, toVersion);

        // Both versions map to the same cache file, so the update would read and write one file;
        // the patch is refused.
        if (currentPackagePath == newPackagePath)
        {
            AppServices.GetLogger().Log(ResourceStrings.Get(-2135210849) + currentPackagePath, LogLevel.Error);
            return false;
        }

        if (!ArchiveHelper.IsValidZipArchive(patchPath))
        {
            AppServices.GetLogger().Log(ResourceStrings.Get(-2135210918) + patchPath, LogLevel.Error);
            return false;
        }

        if (!ArchiveHelper.IsValidZipArchive(currentPackagePath))
        {
            AppServices.GetLogger().Log(ResourceStrings.Get(-2135210918) + currentPackagePath, LogLevel.Error);
            return false;
        }

        if (!ArchiveUpdater.UpdateFromArchive(
                currentPackagePath,
                newPackagePath,
                patchPath,
                progress => game.Progress = progress))
        {
            FileSystemHelper.DeleteFileSafe(patchPath);
            // The dialog's confirm action resets the game to NotInstalled and reruns UpdateGame
            // with patching off, so only a cached or freshly downloaded full package is used.
            AppServices.GetDispatcher().InvokeOnUiThread(
                () => AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDialogs().ShowDialog(
                        LocalizedStrings.LocalizedText30(),
                        string.Format(LocalizedStrings.LocalizedText27(), game.Title),
                        () =>
                        {
                            game.Status = InstallState.NotInstalled;
                            UpdateGame(game, game.PrefersExperimental(), false);
                        },
                        () => { },
                        LocalizedStrings.LocalizedText29(),
                        LocalizedStrings.LocalizedText09())));
            return false;
        }

        FileSystemHelper.DeleteFileSafe(patchPath);
        // The old package is kept when it is the latest stable or experimental one, because
        // UpdateGame can patch from it into the other channel.
        if (!IsLatestPackage(currentPackagePath, game))
        {
            FileSystemHelper.DeleteFileSafe(currentPackagePath);
        }

        return true;
    }

    /// <summary>
    /// Patches and then installs. A failed patch leaves the install marker set, so the forced
    /// refresh shows Corrupt if a version was installed and NotInstalled otherwise.
    /// </summary>
    private static void ApplyPatchAndInstall(ProductInstall game, ReleaseVersion fromVersion, ReleaseVersion toVersion)
    {
        if (!ApplyPatch(game, fromVersion, toVersion))
        {
            AppServices.GetLogger().Log(ResourceStrings.Get(-2135211638) + game, LogLevel.Error);
            game.SetInstallMarker(true);
            RefreshStatus(game, true);
            return;
        }

        InstallPackage(game, InstallState.Updating);
    }

    /// <summary>
    /// Returns true on any problem: no installed version (the .Value call throws), a missing
    /// package or game directory, a missing file, or a CRC mismatch. A full pass clears the install
    /// marker and a failure sets it. Either way a forced refresh runs at the end.
    /// </summary>
    private static bool HasValidationErrors(ProductInstall game)
    {
        try
        {
            string packagePath = GetPackagePath(game, game.VersionInstalled.Value);
            if (!File.Exists(packagePath))
            {
                game.SetInstallMarker(true);
                throw new Exception(ResourceStrings.Get(-2135210888));
            }

            string installPath = game.GetGameDirectory();
            if (!Directory.Exists(installPath))
            {
                game.SetInstallMarker(true);
                throw new Exception(ResourceStrings.Get(-2135210977));
            }

            try
            {
                game.Progress = 0;
                game.Status = InstallState.Checking;

                using (ZipFile zip = ZipFile.Read(packagePath))
                {
                    // The common root is stripped from each entry name so the archive's top folder
                    // maps onto the game directory. For example, with root "game" plus a separator
                    // (length 5), "game/bin/a.dll" becomes "bin/a.dll".
                    int rootLength = GetCommonRootDirectory(zip.Entries).Length;
                    long processedSize = 0;
                    // The total is a double, so the later division gives a fraction rather than
                    // integer division.
                    double totalSize = zip.Where(entry => !entry.IsDirectory).Sum(entry => entry.UncompressedSize);

                    foreach (ZipEntry entry in zip.Where(e => !e.IsDirectory))
                    {
                        string filePath = Path.Combine(
                            installPath,
                            entry.FileName.Substring(rootLength).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));

                        if (!File.Exists(filePath))
                        {
                            throw new Exception(ResourceStrings.Get(-2135205459) + filePath);
                        }

                        using (FileStream stream = FileSystemHelper.OpenFileSafe(filePath, FileMode.Open))
                        {
                            // CRC-32 over the whole file on disk must equal the CRC stored in the
                            // zip entry.
                            if (new CRC32().GetCrc32(stream) != entry.Crc)
                            {
                                throw new Exception(ResourceStrings.Get(-2135210973) + filePath);
                            }
                        }

                        processedSize += entry.UncompressedSize;
                        // Progress goes by uncompressed bytes. For example, 30 of 120 bytes
                        // checked gives 100 × 0.25 = 25.
                        game.Progress = (byte)(100d * (processedSize / totalSize));
                    }
                }

                game.SetInstallMarker(false);
                return false;
            }
            catch
            {
                // Marks the game, then rethrows so the outer catch logs the error and returns
                // true.
                game.SetInstallMarker(true);
                throw;
            }
        }
        catch (Exception ex)
        {
            AppServices.GetLogger().LogException(ex, ResourceStrings.Get(-2135210956) + game);
            return true;
        }
        finally
        {
            RefreshStatus(game, true);
        }
    }

    /// <summary>
    /// Deletes the files listed in the state file that InstallPackage writes, joining each with the
    /// game directory by concatenation, the same way InstallPackage built them. Without a state
    /// file nothing is deleted.
    /// </summary>
    private static void RemoveInstalledFiles(ProductInstall game)
    {
        string installPath = game.GetGameDirectory();
        string stateFilePath = game.GetStateFilePath();
        if (!File.Exists(stateFilePath))
        {
            return;
        }

        foreach (string relativePath in File.ReadAllLines(stateFilePath))
        {
            FileSystemHelper.DeleteFileSafe(installPath + relativePath);
        }

        FileSystemHelper.RemoveDirectorySafe(installPath);
        FileSystemHelper.DeleteFileSafe(stateFilePath);
    }

    /// <summary>
    /// Prefers a cached full package of toVersion, then a cached patch, and only then downloads the
    /// patch from fromVersion to toVersion.
    /// </summary>
    private static void UpdateToVersion(ProductInstall game, ReleaseVersion fromVersion, ReleaseVersion toVersion)
    {
        if (ArchiveHelper.IsValidZipArchive(GetPackagePath(game, toVersion)))
        {
            InstallPackage(
                game,
                game.VersionInstalled.HasValue ? InstallState.Updating : InstallState.Installing);
            return;
        }

        string patchPath = GetPatchPath(game, fromVersion, toVersion);
        if (ArchiveHelper.IsValidZipArchive(patchPath))
        {
            ApplyPatchAndInstall(game, fromVersion, toVersion);
            return;
        }

        game.Status = InstallState.Downloading;
        string status = string.Format(
            LocalizedStrings.LocalizedText15(),
            game.Title,
            fromVersion.ToString(),
            game.GetTargetVersion().ToString());

        TaskManager.GetInstance().CreateTask(
            game,
            status,
            UrlFactory.BuildPatchUrl(game.GetRevision(), fromVersion.ToString(), toVersion.ToString()),
            Path.GetFileName(patchPath),
            progress => game.Progress = progress,
            package =>
            {
                AppServices.GetLogger().Log(ResourceStrings.Get(-2135211632) + package, LogLevel.Info);
                ApplyPatchAndInstall(game, fromVersion, toVersion);
            },
            package =>
            {
                AppServices.GetLogger().Log(ResourceStrings.Get(-2135211595) + package, LogLevel.Info);
                RefreshStatus(game, true);
                if (package.Result != ResultState.Failed)
                {
                    return;
                }

                AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDialogs().ShowDialog(
                        LocalizedStrings.LocalizedText30(),
                        string.Format(LocalizedStrings.LocalizedText27(), game.Title),
                        () => UpdateGame(game, game.PrefersExperimental(), false),
                        () => { },
                        LocalizedStrings.LocalizedText29(),
                        LocalizedStrings.LocalizedText09()));
            },
            isActive => game.Status = isActive ? InstallState.Downloading : InstallState.DownloadingPaused);
    }

    private static string GetPackageFileName(ProductInstall game, ReleaseVersion version)
    {
        return string.Format(ResourceStrings.Get(-2135210518), game.GetInstallName(), version.ToString());
    }

    private static string GetPackagePath(ProductInstall game, ReleaseVersion version)
    {
        // Packages live in the cache directory under a name built from the install name and the
        // version.
        return PathHelpers.GetCacheFilePath(GetPackageFileName(game, version));
    }

    private static string GetPatchPath(ProductInstall game, ReleaseVersion fromVersion, ReleaseVersion toVersion)
    {
        // A patch name is built from the package names of both versions without their extensions,
        // so each pair of versions has its own cache file.
        return PathHelpers.GetCacheFilePath(
            string.Format(
                ResourceStrings.Get(-2135210509),
                Path.GetFileNameWithoutExtension(GetPackageFileName(game, fromVersion)),
                Path.GetFileNameWithoutExtension(GetPackageFileName(game, toVersion))));
    }

    private static string GetCommonRootDirectory(System.Collections.Generic.ICollection<ZipEntry> entries)
    {
        // Picks the shortest name with exactly one slash, such as "root/" for a directory entry or
        // "root/a.txt" for a file, and takes its folder as the common root. If no name has exactly
        // one slash, or some name does not sit under that folder, the root is empty and names are
        // used unchanged.
        var rootEntry =
            entries
                .Where(p => p.FileName.Split(new char[] { '/' }).Length == 2)
                .OrderBy(p => p.FileName.Length)
                .FirstOrDefault();

        if (rootEntry == null
            || !entries.All(p => p.FileName.StartsWith(Path.GetDirectoryName(rootEntry.FileName) + "/", StringComparison.Ordinal)))
        {
            return string.Empty;
        }

        // Ends with the platform separator. The caller here uses only the length, to strip the
        // prefix from entry names.
        return Path.GetDirectoryName(rootEntry.FileName) + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Installs a cached package. Repair uses the installed version; every other state uses the
    /// target version. Extraction to a temp directory counts 0–95% and moving files into the game
    /// directory counts 95–100%. Only after every file has moved is VersionInstalled set and the
    /// marker cleared.
    /// </summary>
    private static void InstallPackage(ProductInstall game, InstallState installState)
    {
        ReleaseVersion version = (installState == InstallState.Repair
                                      ? game.VersionInstalled
                                      : game.GetTargetVersion()).Value;
        string packagePath = GetPackagePath(game, version);
        string extractPath = PathHelpers.GetTempDirectory(packagePath + ResourceStrings.Get(-2135210607));

        AppServices.GetLogger().Log(
            string.Format(ResourceStrings.Get(-2135210590), game.Title, version),
            LogLevel.Important);

        try
        {
            game.Status = installState;
            // The marker is set before any file changes, so an install that dies partway reads as
            // Corrupt on the next refresh.
            game.SetInstallMarker(true);
            game.Progress = 0;

            // The old files are removed before extraction. A failure after this point leaves the
            // game marked and without those files.
            RemoveInstalledFiles(game);
            FileSystemHelper.RecreateDirectory(extractPath);
            ArchiveHelper.ExtractArchive(
                packagePath,
                extractPath,
                zip => ArchiveHelper.TrackExtractProgress(zip, 0, 95, progress => game.Progress = progress));

            string sourceDirectory = extractPath;
            string[] rootEntries = Directory.GetFileSystemEntries(extractPath, ResourceStrings.Get(-2135205057));
            // When the archive's top level holds a single directory, its contents are installed
            // instead. For example, an archive whose only top entry is "Game" installs the files
            // inside "Game".
            if (rootEntries.Length == 1
                && Directory.Exists(rootEntries[0]))
            {
                sourceDirectory = rootEntries[0] + Path.DirectorySeparatorChar;
            }

            string[] relativeFiles = FileSystemHelper.GetRelativeFiles(sourceDirectory, true);
            string installPath = game.GetGameDirectory();
            FileSystemHelper.EnsureDirectory(installPath);

            for (int i = 0; i < relativeFiles.Length; i++)
            {
                string sourcePath = sourceDirectory + relativeFiles[i];
                // GetRelativeFiles may list directories; only files are moved.
                if (Directory.Exists(sourcePath))
                {
                    continue;
                }

                FileSystemHelper.MoveFileSafe(sourcePath, installPath + relativeFiles[i], true);
                // Progress uses i before the move counts. For example, i = 50 of 100 gives 95 + 5
                // × 0.5 = 97.5, stored as 97.
                game.Progress = (byte)(95f + 5f * (i / (float)relativeFiles.Length));
            }

            // Failing to write the state file is only logged and does not fail the install.
            // Without the file, RemoveInstalledFiles later deletes nothing.
            try
            {
                string stateFilePath = game.GetStateFilePath();
                FileSystemHelper.WriteAllTextSafe(stateFilePath, string.Join(Environment.NewLine, relativeFiles));
                File.SetAttributes(stateFilePath, FileAttributes.Hidden);
            }
            catch (Exception ex)
            {
                AppServices.GetLogger().LogException(ex, string.Format(ResourceStrings.Get(-2135210663), game, ex));
            }

            game.VersionInstalled = version;
            AppServices.GetLogger().Log(string.Format(ResourceStrings.Get(-2135210634), game), LogLevel.Important);
            game.Status = InstallState.Installed;
            game.SetInstallMarker(false);
            // The token check runs after a successful install, and its result is ignored here.
            VerifyMasterToken(game, isValid => { });
        }
        catch (Exception ex)
        {
            AppServices.GetLogger().LogException(
                ex,
                string.Format(ResourceStrings.Get(-2135210712), game.Title, version, ex));
            AppServices.GetDispatcher().InvokeOnUiThread(
                () => AppServices.GetDialogs().ShowMessage(
                    LocalizedStrings.LocalizedText59(),
                    string.Format(LocalizedStrings.LocalizedText58(), game.Title, ex),
                    null,
                    ResourceStrings.Get(-2135200687),
                    false));
            // The marker stays set, so the forced refresh in finally gives Corrupt when an earlier
            // version is recorded, and NotInstalled otherwise.
            game.SetInstallMarker(true);
        }
        finally
        {
            // The temp directory is deleted and the status refreshed whether the install succeeded
            // or failed.
            FileSystemHelper.DeleteDirectoryTree(extractPath);
            RefreshStatus(game, true);
        }
    }

    /// <summary>
    /// Compares cache paths with string.Equals, an ordinal, case-sensitive comparison.
    /// </summary>
    private static bool IsLatestPackage(string packagePath, ProductInstall game)
    {
        if (game.VersionLatestStable.HasValue
            && GetPackagePath(game, game.VersionLatestStable.Value).Equals(packagePath))
        {
            return true;
        }

        if (game.VersionLatestExperimental.HasValue
            && GetPackagePath(game, game.VersionLatestExperimental.Value).Equals(packagePath))
        {
            return true;
        }

        return false;
    }

    private static void OpenSubfolder(ProductInstall game, string directory, string subdirName)
    {
        RefreshStatus(game, false);
        if (game.Status != InstallState.Installed)
        {
            return;
        }

        string path = Path.Combine(directory, subdirName);
        // The subfolder is created if missing, so opening it does not fail on a fresh install.
        FileSystemHelper.EnsureDirectory(path);
        Process.Start(path);
    }

    private static void Uninstall(ProductInstall game)
    {
        // The game's tasks are cancelled before its files go, so no download or install of this
        // game keeps running over the removal.
        TaskManager.GetInstance().CancelTasksOf(game);
        game.VersionInstalled = null;
        RemoveInstalledFiles(game);
        game.Status = InstallState.NotInstalled;
    }

    /// <summary>
    /// Requires a refreshed status of Installed and shows a message otherwise, even when quiet.
    /// Equal installed and target versions only show the up-to-date message when asked; any
    /// difference starts UpdateToVersion from the installed version.
    /// </summary>
    private static void CheckForUpdate(ProductInstall game, bool showUpToDate)
    {
        if (!game.IsHidden())
        {
            return;
        }

        using (game.AcquireLock(ResourceStrings.Get(-2135210274)))
        {
            RefreshStatus(game, false);
            if (game.Status != InstallState.Installed)
            {
                AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDialogs().ShowMessage(
                        LocalizedStrings.LocalizedText48(),
                        string.Format(LocalizedStrings.LocalizedText47(), game.Title),
                        null,
                        ResourceStrings.Get(-2135200687),
                        false));
                return;
            }

            ReleaseVersion installedVersion = game.VersionInstalled.Value;
            ReleaseVersion latestVersion = game.GetTargetVersion().Value;

            if (installedVersion == latestVersion)
            {
                if (showUpToDate)
                {
                    AppServices.GetDispatcher().InvokeOnUiThread(
                        () => AppServices.GetDialogs().ShowMessage(
                            LocalizedStrings.LocalizedText88(),
                            string.Format(LocalizedStrings.LocalizedText87(), game.Title, installedVersion),
                            null,
                            ResourceStrings.Get(-2135200687),
                            false));
                }

                return;
            }

            UpdateToVersion(game, installedVersion, latestVersion);
        }
    }
}
