/*
 * Tests mod packages for a throwaway game. Each package is a zip built here that holds one
 * manifest entry; ModPackageReader reads it and ItemStore orders it. The constructor gives the
 * game a GUID-based install tag. Dispose takes the game out of the settings' game list, deletes
 * the package folder and removes the game's folders. One test saves a reordered, partly enabled
 * list and checks that a fresh load brings back that order and those flags. The other writes a
 * command-line file naming a package and checks the copy into the game, the message and the
 * mod-list request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ionic.Zip;
using Xunit;

/// <summary>
/// Mods: a package (a zip holding the manifest ModPackageReader reads) is read, ordered and switched
/// for its game through ItemStore, and installed into its game from the command line.
/// </summary>
public sealed class ModTests : IDisposable
{
    /// <summary>
    /// Package folder under the shared test root. xunit builds a new instance for each test, so
    /// every test gets its own folder.
    /// </summary>
    private readonly string dir = Path.Combine(TestEnvironment.Root, "mods-" + Guid.NewGuid().ToString("N"));

    private readonly ProductInstall game = new ProductInstall();

    public ModTests()
    {
        TestEnvironment.Init();
        Directory.CreateDirectory(this.dir);
        // Package writes this tag into each manifest, and the first test checks that it comes back
        // as the mod's game tag.
        this.game.SetInstallTag("modgame-" + Guid.NewGuid().ToString("N"));
        this.game.Initialize("Mod game", "Standard");
    }

    public void Dispose()
    {
        LauncherSettingsService.Instance.GetGames().Remove(this.game);
        Directory.Delete(this.dir, true);
        GameFolders.Remove(this.game);
    }

    [Fact]
    public void ReadListReorderDisable_SavedOrderAndEnabledSetComeBackOnNextLoad()
    {
        var files = new[] { "alpha", "beta", "gamma" }.Select(id => this.Package(id)).ToList();
        // The packages have no saved order yet, so the loaded list follows the input order (alpha,
        // beta, gamma) and every mod is disabled.
        var mods = ItemStore.LoadModOrder(this.game, files.Select(ModPackageReader.ReadPackage).ToList());
        Assert.Equal(new[] { "alpha", "beta", "gamma" }, mods.Select(m => m.GetId()));
        Assert.Equal("Title alpha", mods[0].Title);
        Assert.Equal(this.game.GetInstallTag(), mods[0].GetGameTag());
        Assert.Equal(files[0], mods[0].GetFilePath());
        Assert.True(mods.All(m => !m.IsEnabled));

        // The list's order is the order the mods window saves: gamma moved to the top, beta left off.
        var shown = new List<ModInfo> { mods[2], mods[0], mods[1] };
        shown[0].IsEnabled = true;
        shown[1].IsEnabled = true;
        // Saves gamma, alpha, beta with only gamma and alpha enabled. The reload reads the
        // packages again, so its result rests only on what was saved, not on these objects.
        ItemStore.SaveModOrder(this.game, shown);

        var reloaded = ItemStore.LoadModOrder(this.game, files.Select(ModPackageReader.ReadPackage).ToList());
        Assert.Equal(new[] { "gamma", "alpha", "beta" }, reloaded.Select(m => m.GetId()));
        Assert.Equal(new[] { true, true, false }, reloaded.Select(m => m.IsEnabled));
    }

    [Fact]
    public void InstallFromCommandLine_CopiesModIntoItsGameAndEnablesItOnConfirm()
    {
        var package = this.Package("cmdmod");
        // The game is in the settings' list for this test only; Dispose removes it.
        LauncherSettingsService.Instance.GetGames().Add(this.game);
        var modListRequests = 0;
        // Counts mod-list requests raised on this game; the confirmed install must raise exactly
        // one.
        this.game.AddModListRequested((s, e) => modListRequests++);
        // The command-line file's path comes from a private static method, read by reflection so
        // that the test writes the file the installer then consumes.
        var argsFile = (string)typeof(LaunchArguments)
            .GetMethod("GetCommandLineFilePath", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, null);
        // Two lines: a program name, then a key=value argument holding the package path in single
        // quotes.
        FileSystemHelper.WriteAllTextSafe(
            argsFile,
            "launcher.exe" + Environment.NewLine + ResourceStrings.Get(-2135209221) + "='" + package + "'");

        // RecordingDialogs answers every dialog with confirm and ImmediateDispatcher runs actions
        // at once, so the install and its confirmation are finished when this returns.
        PluginInstaller.InstallFromCommandLine();

        // The expected copy sits in the game's install folder, in a subfolder, named by the
        // package id plus a suffix; the subfolder and suffix both come from resource strings.
        var installed = Path.Combine(
            this.game.GetInstallDirectory(),
            ResourceStrings.Get(-2135209329),
            "cmdmod" + ResourceStrings.Get(-2135209234));
        Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(installed));
        Assert.False(File.Exists(argsFile));
        Assert.Contains(TestEnvironment.Dialogs.Messages, m => m.StartsWith(LocalizedStrings.LocalizedText79()));
        Assert.Equal(1, modListRequests);
    }

    /// <summary>A mod package for this test's game: a zip holding the manifest.</summary>
    private string Package(string id)
    {
        // The values are the id, this game's install tag, a title, a version, the Local kind as a
        // byte, a date, an author and a description; the element names come from resource strings.
        var manifest = new XElement(
            "mod",
            new XElement(ResourceStrings.Get(-2135209504), id),
            new XElement(ResourceStrings.Get(-2135209473), this.game.GetInstallTag()),
            new XElement(ResourceStrings.Get(-2135209484), "Title " + id),
            new XElement(ResourceStrings.Get(-2135209600), "1.0"),
            new XElement(ResourceStrings.Get(-2135209582), (byte)ModKind.Local),
            new XElement(ResourceStrings.Get(-2135209556), "2024-01-01"),
            new XElement(ResourceStrings.Get(-2135209538), "Author"),
            new XElement(ResourceStrings.Get(-2135209655), "About " + id));
        var path = Path.Combine(this.dir, id + ".zip");
        using (var zip = new ZipFile())
        {
            // The manifest is the zip's only entry.
            zip.AddEntry(ResourceStrings.Get(-2135209948), manifest.ToString());
            zip.Save(path);
        }

        return path;
    }
}
