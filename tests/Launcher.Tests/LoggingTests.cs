/*
 * Checks that a FileLogger set to Important writes the Important and Error entries to the one file
 * it creates in a fresh folder, and drops both Info entries, the plain one and the one built
 * lazily. The test expects LogException to write at Error level.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>FileLogger writes the entries at or above its level to its file, and only those.</summary>
public sealed class LoggingTests
{
    public LoggingTests()
    {
        TestEnvironment.Init();
    }

    [Fact]
    public void FileLogger_WritesEntriesAtOrAboveItsLevelOnly()
    {
        // A GUID-based folder name, so Single below finds only this logger's file.
        var folder = "Logs-" + Guid.NewGuid().ToString("N");
        var logger = new FileLogger(folder, LogLevel.Important);

        logger.Log("info entry", LogLevel.Info);
        logger.Log("important entry", LogLevel.Important);
        logger.Log("error entry", LogLevel.Error);
        logger.Log(() => "lazy info entry", LogLevel.Info);
        logger.LogException(new InvalidOperationException("boom"), "failure entry");
        // The file is read only after Dispose, once the logger is done with it.
        logger.Dispose();

        var text = File.ReadAllText(Directory.GetFiles(PathHelpers.ResolveRootedPath(folder)).Single());
        // This also matches "lazy info entry", so one check covers both Info entries.
        Assert.DoesNotContain("info entry", text);
        Assert.Contains("[Important] important entry", text);
        Assert.Contains("[Error] error entry", text);
        Assert.Contains("[Error] failure entry", text);
    }
}
