/*
 * Runs a game through GameInstallManager against a LocalFileServer: TestGames.InstallGame installs
 * it from a served package, and each test then verifies, repairs, removes or refuses it. The
 * checks cover the InstallState, the install marker, the files on disk, the requests made and the
 * dialogs shown. TestGames.Reset runs before and after each test so catalog state does not carry
 * over. The last tests cover FileSystemHelper's open and move helpers and RefreshStatus on an
 * entry built by hand.
 */
using System;
using System.IO;
using System.Linq;
using App.Views;
using Xunit;

/// <summary>
/// A purchased game's life through GameInstallManager: install from a downloaded package, verify,
/// repair and uninstall; and the status, purchase and file rules these rest on.
/// </summary>
public sealed class InstallTests : IDisposable
{
    private readonly LocalFileServer server = new LocalFileServer();

    public InstallTests()
    {
        TestEnvironment.Init();
        TestGames.Reset();
    }

    public void Dispose()
    {
        this.server.Dispose();
        TestGames.Reset();
    }

    [Fact]
    public void UpdateGame_DownloadsAndInstallsThePackage()
    {
        var game = TestGames.InstallGame(this.server);

        Assert.Equal(InstallState.Installed, game.Status);
        Assert.True(game.VersionInstalled == ReleaseVersion.Parse("1.0.0"));
        // No install marker may remain once the install has finished.
        Assert.False(game.HasInstallMarker());
        foreach (var file in TestGames.GameFiles)
        {
            Assert.Equal(file.Value, File.ReadAllText(game.GetGameDirectory() + file.Key));
        }

        // The package is requested by its id and version.
        Assert.Contains("1/1.0.0.zip", this.server.Requests);
        Assert.Empty(TestEnvironment.Dialogs.Messages);
    }

    [Fact]
    public void CheckGameFiles_FindsNoErrorsOnIntactFiles_MarksCorruptOnDamagedFile()
    {
        var game = TestGames.InstallGame(this.server);

        // CheckGameFiles returns true when it finds errors, so false here means the files are
        // intact and no message is shown.
        Assert.False(GameInstallManager.CheckGameFiles(game, false));
        Assert.Equal(InstallState.Installed, game.Status);
        Assert.Empty(TestEnvironment.Dialogs.Messages);

        // Changing one file's content is enough for the next check to find it.
        File.WriteAllText(game.GetGameDirectory() + "readme.txt", "damaged");

        Assert.True(GameInstallManager.CheckGameFiles(game, false));
        Assert.Equal(InstallState.Corrupt, game.Status);
        Assert.Single(TestEnvironment.Dialogs.Messages);
    }

    [Fact]
    public void RepairGame_RestoresTheDamagedFile()
    {
        var game = TestGames.InstallGame(this.server);
        var readme = game.GetGameDirectory() + "readme.txt";
        File.WriteAllText(readme, "damaged");

        GameInstallManager.RepairGame(game, false);

        // readme.txt holds the package's text again.
        Assert.Equal("read me", File.ReadAllText(readme));
        Assert.Equal(InstallState.Installed, game.Status);
        Assert.False(game.HasInstallMarker());
    }

    [Fact]
    public void RepairGame_LeavesAGameThatIsDownloadingAsItIs()
    {
        var game = TestGames.InstallGame(this.server);
        // A game marked Downloading must be left untouched by repair.
        game.Status = InstallState.Downloading;

        GameInstallManager.RepairGame(game, false);

        Assert.Equal(InstallState.Downloading, game.Status);
    }

    [Fact]
    public void RepairGame_DownloadsThePackageAgainWhenTheCachedOneIsGone()
    {
        var game = TestGames.InstallGame(this.server);
        var readme = game.GetGameDirectory() + "readme.txt";
        File.Delete(readme);
        // Every file in the cache root is deleted, so repair has no local package and must fetch
        // it again.
        foreach (var cached in Directory.GetFiles(PathHelpers.GetRootDirectoryWithSeparator()))
        {
            File.Delete(cached);
        }

        GameInstallManager.RepairGame(game, false);
        TestGames.DrainDownloads(this.server);

        // Two requests: one from the install and one from the repair.
        Assert.Equal(2, this.server.Requests.Count(r => r == "1/1.0.0.zip"));
        Assert.Equal("read me", File.ReadAllText(readme));
        Assert.Equal(InstallState.Installed, game.Status);
    }

    [Fact]
    public void RemoveGame_RemovesTheInstalledFilesAndTheVersion()
    {
        var game = TestGames.InstallGame(this.server);

        GameInstallManager.RemoveGame(game);

        Assert.False(Directory.Exists(game.GetGameDirectory()));
        Assert.Null(game.VersionInstalled);
        Assert.Equal(InstallState.NotInstalled, game.Status);
    }

    [Fact]
    public void UnpurchasedGame_IsNeitherInstalledNorCheckedNorRepaired()
    {
        // The catalog lists the dlc without a purchase. Its package is still served, so any
        // attempt to fetch it would show in the requests.
        TestGames.ApplyCatalog(TestGames.FetchCatalog());
        var dlc = TestGames.Find(TestGames.DlcId);
        TestGames.ServePackage(this.server, TestGames.DlcId, "1.0.0", TestGames.BuildPackage(TestGames.GameFiles));

        GameInstallManager.UpdateGame(dlc, false, true);
        TestGames.DrainDownloads(this.server);
        // An installed version is set by hand so that check and repair would have something to act
        // on.
        dlc.VersionInstalled = ReleaseVersion.Parse("1.0.0");

        Assert.False(GameInstallManager.CheckGameFiles(dlc, true));
        GameInstallManager.RepairGame(dlc, false);

        // No request for the dlc package shows that neither the update nor the repair fetched it.
        Assert.DoesNotContain("3/1.0.0.zip", this.server.Requests);
        Assert.False(dlc.HasInstallMarker());
        Assert.Empty(TestEnvironment.Dialogs.Messages);
    }

    [Fact]
    public void FileHelpers_RethrowAFailureNoLockCaused_AndAMoveWithoutOverwriteKeepsTheTarget()
    {
        var dir = Path.Combine(TestEnvironment.Root, "files-" + Guid.NewGuid().ToString("N"));
        var source = Path.Combine(dir, "source.txt");
        var target = Path.Combine(dir, "target.txt");
        Directory.CreateDirectory(dir);
        File.WriteAllText(source, "new");
        File.WriteAllText(target, "kept");

        // CreateNew on an existing file fails for a reason other than a lock, and the helper must
        // pass that IOException on.
        Assert.Throws<IOException>(() => FileSystemHelper.OpenFileSafe(target, FileMode.CreateNew));
        // A move onto an existing target without overwrite throws and leaves both files as they
        // were.
        Assert.Throws<IOException>(() => FileSystemHelper.MoveFileSafe(source, target, false));
        Assert.Equal("kept", File.ReadAllText(target));
        Assert.Equal("new", File.ReadAllText(source));
    }

    [Fact]
    public void RefreshStatus_LeavesRunningWorkUnlessForced()
    {
        var entry = new ProductInstall();
        entry.SetInstallTag("sampletool");
        entry.VersionInstalled = ReleaseVersion.Parse("2.0.0");
        entry.Status = InstallState.Downloading;
        // Without force, the running Downloading status is kept. With force, the status is worked
        // out again from the installed version.
        GameInstallManager.RefreshStatus(entry, false);
        Assert.Equal(InstallState.Downloading, entry.Status);
        GameInstallManager.RefreshStatus(entry, true);
        Assert.Equal(InstallState.Installed, entry.Status);
    }
}
