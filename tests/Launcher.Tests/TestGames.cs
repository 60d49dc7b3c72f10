using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelnoFen.Launcher.Core.MasterServer.DTO;
using BelnoFen.Launcher.Win.Properties;
using Ionic.Zip;
using Xunit;

/// <summary>
/// The catalog and games installed from it, for tests. The catalog comes from the stand-in
/// (AccountAccess) and is applied as ItemsView applies it; a purchased game is installed by
/// GameInstallManager.UpdateGame from a package served by a LocalFileServer. Reset clears the
/// entries and every file the catalog's items leave (package cache, installs, and their per-user
/// folders under $HOME/games).
/// </summary>
internal static class TestGames
{
    /// <summary>samplegame: a GameDTO, stable 1.0.0, experimental 1.1.0.</summary>
    public const int GameId = 1;

    /// <summary>sampletool: a plain item, stable 2.0.0.</summary>
    public const int ToolId = 2;

    /// <summary>sampledlc: a DLC of GameId.</summary>
    public const int DlcId = 3;

    public static readonly Dictionary<string, string> GameFiles = new Dictionary<string, string>
    {
        { "game.exe", "game body" },
        { "readme.txt", "read me" },
        { "data/level1.dat", "level one" },
    };

    private static readonly string[] Tags = { "samplegame", "sampletool", "sampledlc" };

    public static void Reset()
    {
        LauncherSettingsService.Instance.GetGames().Clear();
        foreach (var tag in Tags)
        {
            GameFolders.Remove(PathHelpers.GetPersonalPath(tag));
        }

        DeleteDirectory(PathHelpers.GetRootDirectoryWithSeparator());
    }

    /// <summary>Asks the catalog stand-in for its items, as ItemsView does, with a bounded wait.</summary>
    public static ItemDTO[] FetchCatalog()
    {
        ApiResponse<ItemDTO[]> response = null;
        AccountAccess.GetRequired().GetItems(r => response = r);
        Assert.True(TestWait.Until(() => response != null, 5000), "no catalog answer");
        Assert.True(response.HasValue);
        return response.Value;
    }

    /// <summary>Applies the catalog as ItemsView.ApplyUpdatesInternal does.</summary>
    public static void ApplyCatalog(ItemDTO[] items)
    {
        foreach (var item in items)
        {
            ItemCatalog.SyncItem(item);
        }

        ItemCatalog.AttachDlcsToGames();
        foreach (var item in items)
        {
            ItemCatalog.WriteItemInfoFile(ItemCatalog.FindItem(item));
        }
    }

    public static ProductInstall Find(int id)
    {
        return LauncherSettingsService.Instance.GetGames().Single(g => g.GetRevision() == id);
    }

    /// <summary>A zip package holding the given files (name to text).</summary>
    public static byte[] BuildPackage(IDictionary<string, string> files)
    {
        using (var zip = new ZipFile())
        using (var stream = new MemoryStream())
        {
            foreach (var file in files)
            {
                zip.AddEntry(file.Key, Encoding.UTF8.GetBytes(file.Value));
            }

            zip.Save(stream);
            return stream.ToArray();
        }
    }

    /// <summary>Points the DownloadServerUrl setting at the server and serves the package where UrlFactory looks for it.</summary>
    public static void ServePackage(LocalFileServer server, int id, string version, byte[] package)
    {
        Settings.GetInstance()["DownloadServerUrl"] = server.BaseUrl;
        server.Add(id + "/" + version + ".zip", package);
    }

    /// <summary>
    /// Waits (bounded) until the download queue has run every job queued so far, with all their
    /// callbacks: the queue runs one job at a time, so a job queued now finishes after them.
    /// </summary>
    public static void DrainDownloads(LocalFileServer server)
    {
        var done = false;
        TaskManager.GetInstance().CreateTask(
            null, "barrier", server.BaseUrl + "barrier-" + Guid.NewGuid().ToString("N"), "barrier",
            _ => { }, _ => done = true, _ => done = true, _ => { });
        Assert.True(TestWait.Until(() => done, 15000), "downloads did not finish");
    }

    /// <summary>Marks the game purchased, loads the catalog, and installs the game's stable package (GameFiles) through UpdateGame.</summary>
    public static ProductInstall InstallGame(LocalFileServer server)
    {
        MasterServerClient.MarkPurchased(GameId);
        ApplyCatalog(FetchCatalog());
        var game = Find(GameId);
        ServePackage(server, GameId, "1.0.0", BuildPackage(GameFiles));

        GameInstallManager.UpdateGame(game, false, true);
        DrainDownloads(server);
        return game;
    }

    private static void DeleteDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
        {
            File.SetAttributes(file, FileAttributes.Normal);
        }

        Directory.Delete(path, true);
    }
}
