/*
 * Launches a game whose executable is a shell script that writes its arguments to an output file,
 * so each test can read back how GameInstallManager.LaunchGame started it. The constructor places
 * the script and an argument file in the game directory. GrantExecutable puts a copy in the
 * install directory, which the launch needs; without it, sign-in with the given FileRecord is
 * refused and nothing starts. Dispose waits up to 5 seconds for a started process, kills it if it
 * is still running, then resets the changed settings and removes the folders and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using App.Views;
using Xunit;

/// <summary>
/// Launching an installed game: its executable starts with the argument file once what the
/// licence grants (the executable in the per-user install directory) is in place; without it the
/// sign-in is asked, which refuses, and nothing starts.
/// </summary>
public sealed class LaunchTests : IDisposable
{
    private readonly ProductInstall game = new ProductInstall();

    /// <summary>
    /// A unique output path keeps each run's file apart.
    /// </summary>
    private readonly string output = Path.Combine(TestEnvironment.Root, "launch-" + Guid.NewGuid().ToString("N") + ".txt");

    private readonly string gameDir;

    public LaunchTests()
    {
        TestEnvironment.Init();
        this.game.SetInstallTag("launch-" + Guid.NewGuid().ToString("N"));
        this.game.VersionInstalled = ReleaseVersion.Parse("1.0.0");
        this.gameDir = this.game.GetGameDirectory();
        Directory.CreateDirectory(this.gameDir);
        this.WriteGameExecutable(Path.Combine(this.gameDir, "game.exe"));
        // The first test expects the launched arguments to read back as --root followed by the
        // game directory.
        File.WriteAllText(
            Path.Combine(this.gameDir, ResourceStrings.Get(-2135211219)),
            "--root " + ResourceStrings.Get(-2135211214) + " ");
    }

    public void Dispose()
    {
        var process = this.game.GetProcess();
        if (process != null && !process.WaitForExit(5000))
        {
            process.Kill();
        }

        // The settings the tests change are reset so they do not carry into the next test.
        LauncherSettingsService.Instance.SetValue(null);
        LauncherSettingsService.IsAutoCloseWhenGameLaunch = false;
        Directory.Delete(this.gameDir, true);
        File.Delete(this.output);
        GameFolders.Remove(this.game);
    }

    [Fact]
    public void InstalledGameWithGrantedExecutable_StartsWithItsArgumentFile()
    {
        this.GrantExecutable();

        GameInstallManager.LaunchGame(this.game, false);

        var process = this.game.GetProcess();
        // Up to 10 seconds for the script to exit cleanly before its output is read.
        Assert.True(process.WaitForExit(10000));
        Assert.Equal(0, process.ExitCode);
        var arguments = File.ReadAllLines(this.output);
        Assert.Equal("--root", arguments[0]);
        Assert.Equal(this.gameDir, arguments[1]);
    }

    [Fact]
    public void WithoutGrantedExecutable_TheRefusingSignInStopsTheLaunch()
    {
        LauncherSettingsService.Instance.SetValue(new FileRecord
            {
                Hash = "h", Folder = "f", Url = "u", Name = "n", Label = "l", Signature = "s"
            });

        GameInstallManager.LaunchGame(this.game, false);
        // The callback reports the sign-in result, which must be false here.
        bool? verified = null;
        GameInstallManager.VerifyMasterToken(this.game, ok => verified = ok);

        Assert.True(TestWait.Until(() => verified.HasValue));
        Assert.False(verified.Value);
        // This waits 1 second for output that must not appear, so Until returns false.
        Assert.False(TestWait.Until(() => File.Exists(this.output), 1000));
        Assert.Null(this.game.GetProcess());
    }

    [Fact]
    public void GameNotInstalled_IsNotLaunched_AndTheUserIsTold()
    {
        this.GrantExecutable();
        // With the install marker set, the game is not fully installed, so the launch marks it
        // Corrupt and tells the user.
        this.game.SetInstallMarker(true);

        GameInstallManager.LaunchGame(this.game, false);

        Assert.Equal(InstallState.Corrupt, this.game.Status);
        Assert.Single(TestEnvironment.Dialogs.Messages);
        Assert.Null(this.game.GetProcess());
    }

    [Fact]
    public void AutoCloseSetting_ClosesTheLauncherWhenTheGameStarts()
    {
        this.GrantExecutable();
        LauncherSettingsService.IsAutoCloseWhenGameLaunch = true;
        // The count is taken before the launch, so exactly one shutdown is checked.
        var closed = TestEnvironment.Dialogs.ShutdownCount;

        GameInstallManager.LaunchGame(this.game, false);

        Assert.Equal(closed + 1, TestEnvironment.Dialogs.ShutdownCount);
    }

    /// <summary>Places what the licence would grant: the executable in the install directory.</summary>
    private void GrantExecutable()
    {
        Directory.CreateDirectory(this.game.GetInstallDirectory());
        this.WriteGameExecutable(Path.Combine(this.game.GetInstallDirectory(), "game.exe"));
    }

    /// <summary>A shell script named *.exe that writes its arguments, one a line, to the output file.</summary>
    private void WriteGameExecutable(string path)
    {
        // The script writes to a .tmp file and then renames it, so the output file only ever
        // appears complete.
        File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + this.output + ".tmp' && mv '" + this.output + ".tmp' '" + this.output + "'\n");
        // chmod +x makes the script runnable; without it, the launch could not start it.
        using (var chmod = Process.Start(new ProcessStartInfo("chmod", "+x '" + path + "'") { UseShellExecute = false }))
        {
            if (!chmod.WaitForExit(10000))
            {
                chmod.Kill();
                Assert.Fail("chmod timed out");
            }

            Assert.Equal(0, chmod.ExitCode);
        }
    }
}
