/*
 * Each test starts from TestEnvironment.Init and a reset TestGames, and Dispose resets it again,
 * so entries from one test do not reach the next. Each test makes a local install of the tool and
 * then checks what applying the stub catalog did with it.
 */
using System;
using System.Linq;
using App.Views;
using Xunit;

/// <summary>
/// The catalog: the server's items become local entries (ItemCatalog), DLCs hang under their
/// game, and unpurchased entries that are not ready to play are removed.
/// </summary>
public sealed class CatalogTests : IDisposable
{
    public CatalogTests()
    {
        TestEnvironment.Init();
        TestGames.Reset();
    }

    public void Dispose()
    {
        TestGames.Reset();
    }

    [Fact]
    public void CatalogItemsBecomeEntries_DlcUnderItsGame_UnpurchasedDamagedEntryRemoved()
    {
        // A damaged install of the (unpurchased) tool left from an earlier session.
        var leftover = new ProductInstall();
        leftover.SetInstallTag("sampletool");
        leftover.VersionInstalled = ReleaseVersion.Parse("2.0.0");
        // The marker set to true makes this install the damaged case; the second test leaves it
        // out and expects the entry to be kept.
        leftover.SetInstallMarker(true);

        TestGames.ApplyCatalog(TestGames.FetchCatalog());

        // The three entries are the game, its DLC and the tool, so the leftover does not add a
        // fourth.
        Assert.Equal(3, LauncherSettingsService.Instance.GetGames().Count);
        var game = Assert.IsType<NovaGameItem>(TestGames.Find(TestGames.GameId));
        var dlc = Assert.IsType<ChildEntry>(TestGames.Find(TestGames.DlcId));
        var tool = TestGames.Find(TestGames.ToolId);
        Assert.Equal("Sample Game", game.Title);
        Assert.Equal("samplegame", game.GetInstallRoot());
        Assert.True(game.VersionLatestStable == ReleaseVersion.Parse("1.0.0"));
        Assert.True(game.VersionLatestExperimental == ReleaseVersion.Parse("1.1.0"));
        Assert.Same(dlc, Assert.Single(game.GetChildren()));
        Assert.Same(game, dlc.GetParent());

        // The tool entry found here has no installed version and is not installed, unlike the
        // leftover at 2.0.0.
        Assert.False(tool.IsHidden());
        Assert.Null(tool.VersionInstalled);
        Assert.Equal(InstallState.NotInstalled, tool.Status);
    }

    [Fact]
    public void SyncItem_UnpurchasedInstalledEntryIsKept_AndSyncAgainUpdatesTheSameEntry()
    {
        var leftover = new ProductInstall();
        leftover.SetInstallTag("sampletool");
        leftover.VersionInstalled = ReleaseVersion.Parse("2.0.0");
        var items = TestGames.FetchCatalog();

        TestGames.ApplyCatalog(items);
        var tool = TestGames.Find(TestGames.ToolId);
        // ReleaseVersion.Parse rejects this text, so the second sync is expected to leave
        // VersionLatestStable null and not fail.
        items.Single(i => i.Id == TestGames.ToolId).VersionStable = "bad";
        TestGames.ApplyCatalog(items);

        Assert.Equal(3, LauncherSettingsService.Instance.GetGames().Count);
        Assert.Same(tool, TestGames.Find(TestGames.ToolId));
        Assert.Null(tool.VersionLatestStable);
        Assert.Equal(InstallState.Installed, tool.Status);
        Assert.True(tool.VersionInstalled == ReleaseVersion.Parse("2.0.0"));
    }
}
