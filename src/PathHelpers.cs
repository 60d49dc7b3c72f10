/*
 * Builds the file system paths used for data, cache, download staging and library storage. Most
 * paths start from StringSettings.GetCurrentValue() or ResourceKeys.DataFolder. Library paths
 * start from the user's Personal folder with games appended. Some methods expand environment
 * variables or add a trailing separator, and the rest return the combined path as it is.
 */
using System;
using System.IO;

internal static class PathHelpers
{
    public static string GetExpandedRootDirectory()
    {
        return Environment.ExpandEnvironmentVariables(ResourceKeys.DataFolder);
    }

    public static string GetPersonalDirectory()
    {
        var text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // The check is case-sensitive and matches only the exact lowercase text, so ...\Documents
        // becomes ...\Documents\games.
        if (!text.EndsWith("games"))
        {
            text = Path.Combine(text, "games");
        }

        return Path.GetFullPath(text);
    }

    public static string ResolveRootedPath(string path)
    {
        // Path.Combine returns path unchanged when it is rooted, so absolute inputs ignore the
        // data folder. Relative inputs such as ..\x are then normalized by GetFullPath.
        return Path.GetFullPath(Path.Combine(GetExpandedRootDirectory(), path));
    }

    public static string GetCacheFilePath(string fileName)
    {
        return Path.Combine(StringSettings.GetCurrentValue(), "BelnoFen", fileName);
    }

    public static string GetDownloadTempPath(string name)
    {
        // Example: the name setup gives <current value>\BelnoFen\Games\setup_Game.
        return Path.Combine(StringSettings.GetCurrentValue(), "BelnoFen", "Games", name + "_Game");
    }

    public static string GetPersonalPath(string path)
    {
        return Path.Combine(GetLibraryDirectory(), path);
    }

    public static string GetDirectoryPathWithSeparator(string path)
    {
        // Unlike GetRootDirectoryWithSeparator, this method expands environment variables and
        // places path below the BelnoFen folder.
        return Environment.ExpandEnvironmentVariables(Path.Combine(StringSettings.GetCurrentValue(), "BelnoFen", path)) + Path.DirectorySeparatorChar;
    }

    public static string GetDataRootDirectory()
    {
        return GetLibraryDirectory();
    }

    public static string GetRootDirectoryWithSeparator()
    {
        return Path.Combine(StringSettings.GetCurrentValue(), "BelnoFen") + Path.DirectorySeparatorChar;
    }

    public static string GetExpandedPathUnderRoot(string path)
    {
        return Environment.ExpandEnvironmentVariables(Path.Combine(ResourceKeys.DataFolder, "BelnoFen_P2P", path));
    }

    /// <summary>
    /// Only the file name of path is kept, placed under %TEMP%\BelnoFen and followed by a
    /// separator. Example: a\b\c.zip gives %TEMP%\BelnoFen\c.zip\.
    /// </summary>
    public static string GetTempDirectory(string path)
    {
        return Path.Combine(Path.Combine(Path.GetTempPath(), "BelnoFen"), Path.GetFileName(path))
               + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Example: ...\Documents\games\BelnoFen\Library.
    /// </summary>
    private static string GetLibraryDirectory()
    {
        return Path.Combine(GetPersonalDirectory(), "BelnoFen", "Library");
    }
}
