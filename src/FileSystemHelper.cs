/*
 * Wraps file-system operations so that failures from access rights, locked files or low disk space
 * are put to the user instead of failing at once. Each prompt is raised through the application
 * dispatcher's InvokeOnUiThread. The calling thread then blocks on a ManualResetEvent until a
 * dialog callback sets it. Access-denied failures are reported and then rethrown. Other failures
 * ask the user to close or end the processes holding the file, and the operation calls itself
 * again once the lock is gone. Copying, moving and tree deletion build on the single-file helpers,
 * so one call can raise several prompts in turn.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;

using App.Views;

#endregion

public static class FileSystemHelper
{
    /// <summary>
    /// Loops until the drive holding the directory of path has the requested bytes plus a 200 MiB
    /// margin. While space is short it logs, shows a message, blocks until the button is pressed
    /// and measures again, so it returns only once space suffices. Example: minimumFreeSpace
    /// 1,000,000,000 gives requiredFreeSpace 1,209,715,200.
    /// </summary>
    public static void EnsureFreeSpace(string path, long minimumFreeSpace)
    {
        long requiredFreeSpace = minimumFreeSpace + 200 * 1024 * 1024; // get 200 more MB free

        while (true)
        {
            // Current free disk space.
            var rootPath = Path.GetDirectoryName(path);
            // The drive name is the directory's root with trailing separators removed, so
            // "C:\data\file.bin" yields "C:\data", then "C:\", then "C:".
            string driveName = Path.GetPathRoot(rootPath)
                                   .TrimEnd(new[]
                                       {
                                           Path.DirectorySeparatorChar,
                                           Path.AltDirectorySeparatorChar
                                       });
            // A root of separators only (such as "/") trims to nothing: keep the root then.
            if (driveName.Length == 0)
            {
                driveName = Path.GetPathRoot(rootPath);
            }

            // AvailableFreeSpace is what the current user may use, which can be below the drive's
            // total free space when quotas apply.
            var freeSpace = new DriveInfo(driveName).AvailableFreeSpace;

            // Determine whether there is enough free space on current disk.
            if (requiredFreeSpace <= freeSpace)
            {
                // free space is good
                return;
            }

            // A fresh unsignalled event on each pass makes every round wait for its own button
            // press.
            var requestCleanupEvent = new ManualResetEvent(false);

            AppServices.GetDispatcher().InvokeOnUiThread(
                () =>
                {
                    AppServices.GetLogger().Log(
                        string.Format(
                            ResourceStrings.Get(-2135205231),
                            FileFormat.FormatByteSize(freeSpace),
                            FileFormat.FormatByteSize(requiredFreeSpace)),
                        LogLevel.Important);

                    AppServices.GetDialogs().ShowMessage(
                        LocalizedStrings.LocalizedText42(),
                        string.Format(
                            LocalizedStrings.LocalizedText41(),
                            FileFormat.FormatByteSize(requiredFreeSpace),
                            driveName),
                        () => requestCleanupEvent.Set(),
                        LocalizedStrings.LocalizedText11(),
                        false);
                });

            // After the press the loop reads free space again, so the message repeats until the
            // user has freed enough.
            requestCleanupEvent.WaitOne();
        }
    }

    /// <summary>
    /// Measures copyFrom recursively as a directory or as a single file; when it is neither, no
    /// check runs and the method simply returns.
    /// </summary>
    public static void EnsureFreeSpace(string path, string copyFrom)
    {
        if (Directory.Exists(copyFrom))
        {
            EnsureFreeSpace(path, GetDirectorySize(copyFrom));
        }
        else if (File.Exists(copyFrom))
        {
            EnsureFreeSpace(path, GetFileSize(copyFrom));
        }
    }

    /// <summary>
    /// Creates the target folder first, and with overwrite false an existing target is kept
    /// silently. Access denial is reported, then rethrown without retry, and a missing source is
    /// rethrown as is. Any other failure leads to the locking-process prompt and a recursive retry
    /// when a lock was cleared.
    /// </summary>
    public static void CopyFileSafe(string source, string destination, bool overwrite)
    {
        EnsureDirectory(Path.GetDirectoryName(destination));
        try
        {
            if (!overwrite && File.Exists(destination))
            {
                // file will not be copied as the target file already exists
                return;
            }

            File.Copy(source, destination, overwrite);
        }
        catch (System.UnauthorizedAccessException)
        {
            AskBecauseAccessDeniedFor(destination);
            throw;
        }
        catch (Exception ex)
        {
            if (ex is FileNotFoundException)
            {
                // rethrow if source file not found
                throw;
            }

            // The || stops at the source: the destination is checked only when the prompt for the
            // source returns false.
            if (AskToCloseLockingProcessesFor(source) || AskToCloseLockingProcessesFor(destination))
            {
                CopyFileSafe(source, destination, overwrite);
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// A missing source is a no-op. The free-space check uses the whole source size, including
    /// files that an overwrite of false will skip.
    /// </summary>
    public static void CopyDirectory(string source, string destination, bool overwrite)
    {
        if (!Directory.Exists(source))
        {
            return;
        }

        EnsureDirectory(destination);

        long size = GetDirectorySize(source);
        EnsureFreeSpace(destination, size);

        foreach (var item in GetRelativeFiles(source, true))
        {
            // Relative items keep their leading separator, so both roots are expected in the same
            // form: source "C:\src", item "\sub\a.txt" and destination "D:\dst" give
            // "D:\dst\sub\a.txt". Missing subfolders are created by CopyFileSafe, while empty
            // source folders are not copied because only files are listed.
            CopyFileSafe(source + item, destination + item, overwrite);
        }
    }

    /// <summary>
    /// Removing the old file first routes a read-only or locked file through DeleteFileSafe's
    /// prompts; the parent folder is not created here.
    /// </summary>
    public static FileStream CreateFileSafe(string filePath)
    {
        DeleteFileSafe(filePath);
        return File.Create(filePath);
    }

    /// <summary>
    /// Directory.CreateDirectory also creates missing parents; only access denial is reported, and
    /// other exceptions pass through unchanged.
    /// </summary>
    public static void EnsureDirectory(string path)
    {
        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        catch (System.UnauthorizedAccessException)
        {
            AskBecauseAccessDeniedFor(path);
            throw;
        }
    }

    /// <summary>
    /// Deletes path only when it holds no files and no subfolders; it does not descend into
    /// subfolders.
    /// </summary>
    public static void DeleteEmptyDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        var directoryInfo = new DirectoryInfo(path);
        if (directoryInfo.GetFileSystemInfos().Length == 0)
        {
            directoryInfo.Delete();
        }
    }

    /// <summary>
    /// Each file is deleted on its own first, so read-only or locked files get DeleteFileSafe's
    /// handling. Then attributes are cleared on what remains and the tree is removed in one call. A
    /// retry happens only when the lock prompt for pathToDirectory reports a cleared lock;
    /// otherwise the exception is rethrown.
    /// </summary>
    public static void DeleteDirectoryTree(string pathToDirectory)
    {
        if (!Directory.Exists(pathToDirectory))
        {
            return;
        }
        try
        {
            string[] directoryItems = GetRelativeFiles(pathToDirectory, true);
            for (int i = 0; i < directoryItems.Length; ++i)
            {
                string directoryItem = directoryItems[i];
                DeleteFileSafe(pathToDirectory + directoryItem);
            }

            // A recursive Directory.Delete fails on read-only entries, so their attributes are
            // reset first.
            ClearReadOnlyAttributes(new DirectoryInfo(pathToDirectory));
            Directory.Delete(pathToDirectory, recursive: true);
        }
        catch (System.UnauthorizedAccessException)
        {
            AskBecauseAccessDeniedFor(pathToDirectory);
            throw;
        }
        catch
        {
            if (AskToCloseLockingProcessesFor(pathToDirectory))
            {
                // try again
                DeleteDirectoryTree(pathToDirectory);
                return;
            }

            throw;
        }
    }

    /// <summary>
    /// Walks depth first, resetting each subfolder before entering it, then the files of the
    /// current folder. Setting Normal clears every attribute, such as Hidden or System, not only
    /// ReadOnly.
    /// </summary>
    public static void ClearReadOnlyAttributes(System.IO.DirectoryInfo directory)
    {
        var subDirs = directory.GetDirectories();
        for (int i = 0; i < subDirs.Length; ++i)
        {
            var subDir = subDirs[i];
            subDir.Attributes = FileAttributes.Normal;
            ClearReadOnlyAttributes(subDir);
        }

        var files = directory.GetFiles();
        foreach (var file in files)
        {
            file.Attributes = FileAttributes.Normal;
        }
    }

    /// <summary>
    /// Removes startLocation and every folder below it that has no files at any depth. Any
    /// exception is logged rather than thrown, so the tree can be left partly pruned.
    /// </summary>
    public static void RemoveDirectorySafe(string startLocation)
    {
        try
        {
            DeleteEmptyDirs(new DirectoryInfo(startLocation));
        }
        catch (Exception x)
        {
            AppServices.GetLogger().LogException(
                x,
                "Failed to delete empty directories in '" + startLocation + "'");
        }
    }

    /// <summary>
    /// A missing file is a no-op. Resetting attributes lets read-only files be deleted, and on
    /// other failures the lock prompt runs and the delete is retried by recursion.
    /// </summary>
    public static void DeleteFileSafe(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }
        catch (System.UnauthorizedAccessException)
        {
            AskBecauseAccessDeniedFor(path);
            throw;
        }
        catch
        {
            if (AskToCloseLockingProcessesFor(path))
            {
                // try again
                DeleteFileSafe(path);
                return;
            }

            throw;
        }
    }

    /// <summary>
    /// Sums the lengths of all files at every depth and returns 0 for a missing folder; these are
    /// file lengths, not the space the files take on disk.
    /// </summary>
    public static long GetDirectorySize(string path)
    {
        if (!Directory.Exists(path))
        {
            return 0;
        }

        var allFiles = new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories);
        return allFiles.Sum(f => f.Length);
    }

    /// <summary>
    ///     Get's the list of files for the given directory.
    /// </summary>
    public static string[] GetRelativeFiles(string path, bool recursive)
    {
        var directoryItemsFull = Directory.GetFileSystemEntries(
            path,
            "*",
            recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

        // Keeps files only, reading each entry's attributes, and strips the first path.Length
        // characters. Every entry must therefore begin with path exactly as passed in: "C:\src"
        // and "C:\src\a\b.txt" give "\a\b.txt".
        return directoryItemsFull.Where(
            e => !((File.GetAttributes(e) & FileAttributes.Directory) == FileAttributes.Directory))
            .Select(file => file.Substring(path.Length))
            .ToArray();
    }

    public static long GetFileSize(string filePath)
    {
        if (!File.Exists(filePath))
        {
            // A missing file raises a plain Exception, not FileNotFoundException.
            throw new Exception("File not exists: " + filePath);
        }

        return new FileInfo(filePath).Length;
    }

    public static string GetEntryAssemblyPath()
    {
        return Assembly.GetEntryAssembly().Location;
    }

    /// <summary>
    /// Only queries and shows no prompt: false for a missing file or when the scanner reports no
    /// process, true otherwise.
    /// </summary>
    public static bool HasProcessesLocking(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }

        if (FileLockScanner.GetLockingProcesses(path).Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Moves a file, replacing the target if it already exists and overwrite is set.
    /// </summary>
    public static void MoveFileSafe(string file, string targetFile, bool overwrite)
    {
        // Checking the source first means a missing source never causes the target to be deleted.
        if (!File.Exists(file))
        {
            throw new FileNotFoundException("File to be moved wasn't found", file);
        }

        try
        {
            EnsureDirectory(Path.GetDirectoryName(targetFile));
            // With overwrite, both a file and a directory at the target are removed first, since
            // File.Move fails when the target exists.
            if (overwrite)
            {
                DeleteFileSafe(targetFile);
                // Each delete is a no-op when nothing of that kind exists at targetFile.
                DeleteDirectoryTree(targetFile);
            }

            File.Move(file, targetFile);
            return;
        }
        catch (System.UnauthorizedAccessException)
        {
            // possible reasons: file is locked by some process or 
            // target already exists and is read-only

            if (!File.Exists(file))
            {
                // silently fail - file is already moved (against the background task)
                return;
            }

            // If the target still exists the failure is put to the user for the target, otherwise
            // for the source, and rethrown.
            if (File.Exists(targetFile) || Directory.Exists(targetFile))
            {
                // target exists but is readonly - strange, but let it be user fault
                AskBecauseAccessDeniedFor(targetFile);
                throw;
            }

            AskBecauseAccessDeniedFor(file);
            throw;
        }
        catch
        {
            // Same order as in CopyFileSafe: the target is checked only when the prompt for the
            // source returns false.
            if (AskToCloseLockingProcessesFor(file) || AskToCloseLockingProcessesFor(targetFile))
            {
                // trying to kill the locking processes
                MoveFileSafe(file, targetFile, overwrite);
                return;
            }

            throw;
        }
    }

    /// <summary>
    ///     Open a file safe, this is, killing processes that are locking the file.
    /// </summary>
    public static FileStream OpenFileSafe(string filePath, FileMode mode)
    {
        // The caller owns the returned stream, including one returned by a retry, and must dispose
        // it.
        FileStream fs;
        try
        {
            fs = File.Open(filePath, mode);
        }
        catch (System.UnauthorizedAccessException)
        {
            AskBecauseAccessDeniedFor(filePath);
            throw;
        }
        catch
        {
            if (AskToCloseLockingProcessesFor(filePath))
            {
                // retrying by closing the process
                fs = OpenFileSafe(filePath, mode);
            }
            else
            {
                throw;
            }
        }

        return fs;
    }

    public static FileStream OpenReadSafe(string filePath)
    {
        FileStream stream = null;
        try
        {
            // File.OpenRead opens for reading with read sharing; failures are handled as in
            // OpenFileSafe.
            stream = File.OpenRead(filePath);
        }
        catch (System.UnauthorizedAccessException)
        {
            AskBecauseAccessDeniedFor(filePath);
            throw;
        }
        catch
        {
            if (AskToCloseLockingProcessesFor(filePath))
            {
                // retrying by closing the process
                stream = OpenReadSafe(filePath);
            }
            else
            {
                throw;
            }
        }

        return stream;
    }

    /// <summary>
    /// Afterwards path is an empty folder; all earlier contents are deleted through
    /// DeleteDirectoryTree's prompts.
    /// </summary>
    public static void RecreateDirectory(string path)
    {
        DeleteDirectoryTree(path);
        try
        {
            Directory.CreateDirectory(path);
        }
        catch (System.UnauthorizedAccessException)
        {
            AskBecauseAccessDeniedFor(path);
            throw;
        }
    }

    public static string ReadAllTextUtf8(string filePath)
    {
        // A byte order mark in the file still takes precedence over the UTF-8 default.
        return File.ReadAllText(filePath, Encoding.UTF8);
    }

    public static void WriteAllBytesSafe(string path, byte[] bytes)
    {
        // Deleting first lets a read-only or locked old file go through the prompts before the
        // write, and the folder is then created if needed.
        FileSystemHelper.DeleteFileSafe(path);
        FileSystemHelper.EnsureDirectory(Path.GetDirectoryName(path));
        try
        {
            File.WriteAllBytes(path, bytes);
        }
        catch (System.UnauthorizedAccessException)
        {
            FileSystemHelper.AskBecauseAccessDeniedFor(path);
            throw;
        }
    }

    public static void WriteAllTextSafe(string path, string text)
    {
        FileSystemHelper.DeleteFileSafe(path);
        FileSystemHelper.EnsureDirectory(Path.GetDirectoryName(path));
        try
        {
            // Encoding.UTF8 writes a byte order mark at the start of the file.
            File.WriteAllText(path, text, Encoding.UTF8);
        }
        catch (System.UnauthorizedAccessException)
        {
            FileSystemHelper.AskBecauseAccessDeniedFor(path);
            throw;
        }
    }

    /// <summary>
    /// Shows the path and blocks the caller until the OK callback logs and sets the event. It never
    /// retries, so every caller rethrows afterwards.
    /// </summary>
    private static void AskBecauseAccessDeniedFor(string path)
    {
        var accessDeniedEvent = new ManualResetEvent(false);

        AppServices.GetDispatcher().InvokeOnUiThread(
            () =>
            {
                AppServices.GetDialogs().ShowMessage(
                    ResourceStrings.Get(-2135205286),
                    string.Format(
                        "We won't be able to proceed because we can't access this file:"
                        + "{0}"
                        + "{1}"
                        + "{0}"
                        + "Please grant access and press 'OK'.{0}Do not forget to disable antivirus software on this location or add it to exceptions.",
                        Environment.NewLine,
                        path),
                    () =>
                    {
                        AppServices.GetLogger().Log(
                            ResourceStrings.Get(-2135204966),
                            LogLevel.Info);
                        accessDeniedEvent.Set();
                    },
                    ResourceStrings.Get(-2135200687),
                    false);
            });

        accessDeniedEvent.WaitOne();
    }

    /// <summary>
    /// Works post-order and returns true only when directory itself was deleted, which needs every
    /// subfolder deleted and no files left. The &amp;= does not short-circuit, so all subfolders
    /// are visited even after one is kept. Example: A holding an empty B and a C with one file
    /// deletes B and keeps C and A.
    /// </summary>
    private static bool DeleteEmptyDirs(DirectoryInfo directory)
    {
        var isOk = true;

        foreach (var subDir in directory.GetDirectories())
        {
            isOk &= DeleteEmptyDirs(subDir);
        }

        if (isOk && directory.GetFiles().Length == 0)
        {
            directory.Delete();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each Kill failure, such as a process that already ended or denied access, is swallowed. Kill
    /// does not wait for the exit, so the lock may outlive the call, and the caller's loop scans
    /// again.
    /// </summary>
    private static void KillProcesses(IEnumerable<Process> processes)
    {
        foreach (var process in processes)
        {
            try
            {
                process.Kill();
            }
            catch
            {
                // suppress
            }
        }
    }

    /// <summary>
    ///     This method will ask a user to close or terminate all locking processes.
    ///     Returns true when the file was locked and is not locked anymore, and false when it
    ///     doesn't exist or no process locked it.
    /// </summary>
    private static bool AskToCloseLockingProcessesFor(string criticalPath)
    {
        // asked records whether a prompt has been shown. The loop returns true only when a scan
        // after at least one prompt finds no locks. A file that has vanished returns false even
        // after prompts.
        var asked = false;
        while (true)
        {
            if (!File.Exists(criticalPath))
            {
                return false;
            }

            var lockingProcesses = FileLockScanner.GetLockingProcesses(criticalPath);
            if (lockingProcesses.Count == 0)
            {
                // file is not locked anymore; if it never was, the caller's failure has another
                // cause and a retry would fail the same way
                return asked;
            }

            // ask the user to close those processes and retry, or to terminate them
            var closeDependentAppsEvent = new ManualResetEvent(false);

            // The dialog has two callbacks: one only sets the event, so the loop scans again after
            // the user closes the programs, and the other kills the lockers first.
            AppServices.GetDispatcher().InvokeOnUiThread(
                () =>
                {
                    var lockingProcessNames = lockingProcesses.Select(p => p.ProcessName).ToList();

                    AppServices.GetLogger().Log(
                        string.Format(
                            "Can't proceed to update file '{0}' locked by processess: {1}",
                            criticalPath,
                            CollectionExtensions.JoinToString(lockingProcessNames, ", ")),
                        LogLevel.Important);

                    AppServices.GetDialogs().ShowDialog(
                        LocalizedStrings.LocalizedText37(),
                        string.Format(
                            LocalizedStrings.LocalizedText36(),
                            Environment.NewLine,
                            CollectionExtensions.JoinToString(lockingProcessNames, Environment.NewLine)),
                        () => closeDependentAppsEvent.Set(),
                        () =>
                        {
                            // terminate the locking processes
                            lockingProcesses = FileLockScanner.GetLockingProcesses(criticalPath);
                            // Kills the list fetched again at click time, not the one shown in the
                            // dialog, so processes that started or ended meanwhile are taken into
                            // account.
                            FileSystemHelper.KillProcesses(lockingProcesses);
                            closeDependentAppsEvent.Set();
                        },
                        LocalizedStrings.LocalizedText38(),
                        LocalizedStrings.LocalizedText35());
                });

            // waits for the user to click the button
            closeDependentAppsEvent.WaitOne();
            // Example: with one locker, the user chooses to end it, the next pass finds none and
            // returns true, and the caller retries.
            asked = true;
        }
    }
}
