/*
 * Checks how a ProductInstall game and its ChildEntry items relate: UpdateChildren sets the child
 * set and each new child's parent, locks are seen from the game downward, and a child's
 * experimental preference and target version come from its parent. Each test builds one game and
 * two children whose install tags extend the game's tag. Dispose removes the library folders of
 * all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// A game and its add-ons (ChildEntry): the children set and their parent, and the flags that follow
/// from the relation (locks held below a game, the experimental flag a child takes from its game).
/// </summary>
public sealed class ChildEntryTests : IDisposable
{
    private readonly ProductInstall game = new ProductInstall();

    private readonly ChildEntry first = new ChildEntry();

    private readonly ChildEntry second = new ChildEntry();

    public ChildEntryTests()
    {
        TestEnvironment.Init();
        // A fresh GUID per test keeps the install tags apart between tests, and with them the
        // folders Dispose removes.
        this.game.SetInstallTag("childgame-" + Guid.NewGuid().ToString("N"));
        this.first.SetInstallTag(this.game.GetInstallTag() + "-dlc1");
        this.second.SetInstallTag(this.game.GetInstallTag() + "-dlc2");
    }

    public void Dispose()
    {
        foreach (var item in new[] { this.game, this.first, this.second })
        {
            GameFolders.Remove(item);
        }
    }

    [Fact]
    public void UpdateChildren_SetsParentOfNewChildrenAndRaisesChangedOnlyOnChange()
    {
        var changed = 0;
        this.game.AddChildrenChanged((s, e) => changed++);

        // first appears twice in this list. The count of two below shows the duplicate collapses
        // into one child, and the single event shows one update raises Changed once.
        this.game.UpdateChildren(new List<ChildEntry> { this.first, this.second, this.first });
        Assert.Equal(1, changed);
        Assert.Equal(2, this.game.GetChildren().Count);
        Assert.Same(this.game, this.first.GetParent());
        Assert.Same(this.game, this.second.GetParent());

        // These are the same members in another order, and the count stays at 1, so order alone is
        // not a change.
        this.game.UpdateChildren(new List<ChildEntry> { this.second, this.first });
        Assert.Equal(1, changed);

        // Dropping first is a change: the counter goes to 2 and only second remains.
        this.game.UpdateChildren(new List<ChildEntry> { this.second });
        Assert.Equal(2, changed);
        Assert.Equal(new ProductInstall[] { this.second }, this.game.GetChildren());
    }

    [Fact]
    public void HasLockedChildren_SeesOwnLockAndChildLocks()
    {
        this.game.UpdateChildren(new List<ChildEntry> { this.first });
        Assert.False(this.game.HasLockedChildren());

        // While first holds a lock, the game sees it through its child. A second AcquireLock on
        // first throws, with the holder's text as its detail.
        using (this.first.AcquireLock("child work"))
        {
            Assert.True(this.game.HasLockedChildren());
            Assert.True(this.first.HasLockedChildren());
            var refused = Assert.Throws<PackageException>(() => this.first.AcquireLock("other work"));
            Assert.Equal("child work", refused.GetDetail());
        }

        Assert.False(this.game.HasLockedChildren());
        // A lock on the game itself counts for the game but not for its child, so the check looks
        // down the tree, not up.
        using (this.game.AcquireLock("game work"))
        {
            Assert.True(this.game.HasLockedChildren());
            Assert.False(this.first.HasLockedChildren());
        }
    }

    [Fact]
    public void Flagged_ChildFollowsItsGameForFlagAndTargetVersion()
    {
        this.game.UpdateChildren(new List<ChildEntry> { this.first });
        this.first.VersionLatestStable = ReleaseVersion.Parse("1.2");
        this.first.VersionLatestExperimental = ReleaseVersion.Parse("1.3");
        var refreshed = 0;
        this.first.AddRefreshed((s, e) => refreshed++);

        // The child's own setting has no effect while its game does not prefer experimental, so
        // the target stays at the stable 1.2.
        this.first.SetPrefersExperimental(true);
        Assert.False(this.first.PrefersExperimental());
        Assert.Equal(ReleaseVersion.Parse("1.2"), this.first.GetTargetVersion());

        this.game.SetPrefersExperimental(true);
        Assert.True(this.first.PrefersExperimental());
        Assert.Equal(ReleaseVersion.Parse("1.3"), this.first.GetTargetVersion());
        // After the two SetPrefersExperimental calls, the child's own and its game's, the child
        // has raised Refreshed twice.
        Assert.Equal(2, refreshed);

        this.game.SetPrefersExperimental(false);
        Assert.False(this.first.PrefersExperimental());
    }
}
