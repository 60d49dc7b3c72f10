using System.IO;

/// <summary>Removes what a test's game left under the per-user library ($HOME/games/...).</summary>
internal static class GameFolders
{
    /// <summary>Deletes the game's library folder, then its parents up to "games" while they are empty.</summary>
    public static void Remove(ProductInstall game)
    {
        Remove(game.GetInstallDirectory());
    }

    /// <summary>Deletes the folder, then its parents up to "games" while they are empty.</summary>
    public static void Remove(string path)
    {
        var dir = new DirectoryInfo(path);
        if (dir.Exists)
        {
            dir.Delete(true);
        }

        for (var parent = dir.Parent; parent != null && parent.Exists; parent = parent.Parent)
        {
            if (parent.GetFileSystemInfos().Length > 0)
            {
                return;
            }

            parent.Delete();
            if (parent.Name == "games")
            {
                return;
            }
        }
    }
}
