/*
 * Hands command-line arguments to the launcher and prefers a saved file over the process's own
 * arguments. LoadArgs reads and deletes the file that SaveArgs writes, one argument per line.
 * Without a file, the real arguments are returned on the first call only, and an empty array after
 * that.
 */
using System;
using System.IO;

public static class LaunchArguments
{
    public static bool argsCaptured;

    private static string GetCommandLineFilePath()
    {
        return Path.Combine(PathHelpers.GetTempDirectory(string.Empty), "LauncherStartCommandArgs.txt");
    }

    public static string[] LoadArgs()
    {
        var filePath = GetCommandLineFilePath();
        if (File.Exists(filePath))
        {
            var content = FileSystemHelper.ReadAllTextUtf8(filePath);
            // Empty lines are dropped, so an empty argument does not survive a save and load.
            var result = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            FileSystemHelper.DeleteFileSafe(filePath);
            return result;
        }

        if (argsCaptured)
        {
            return new string[0];
        }

        var args = Environment.GetCommandLineArgs();

        argsCaptured = true;
        return args;
    }

    public static void SaveArgs()
    {
        FileSystemHelper.WriteAllTextSafe(
            GetCommandLineFilePath(),
            string.Join(Environment.NewLine, Environment.GetCommandLineArgs()));
    }
}
