/*
 * Keeps the launcher's shared list of products in step with item DTOs from the master server.
 * SyncItem finds the entry whose revision equals the DTO id, or creates an entry of the matching
 * subclass. It then copies the DTO fields, parses both versions, refreshes the status and appends
 * new entries to the list. It can also queue file checks or removal through the dispatcher.
 * AttachDlcsToGames links the child entries that are in the list when it runs, so entries synced
 * later stay unlinked until it is called again.
 */
using System;
using System.IO;
using System.Linq;
using BelnoFen.Launcher.Core.MasterServer.DTO;

public static partial class ItemCatalog
{
    /// <summary>
    /// Rebuilds every top-level game's children from the entries whose parent item id equals that
    /// game's revision; child entries themselves are skipped.
    /// </summary>
    public static void AttachDlcsToGames()
    {
        // Taken once, before the loop, so every game is matched against the same set of children.
        var gameDlcList = LauncherSettingsService.Instance.GetGames()
                                                 .OfType<ChildEntry>()
                                                 .ToList();

        foreach (var game in LauncherSettingsService.Instance.GetGames())
        {
            if (game is ChildEntry)
            {
                continue;
            }

            // A child whose parent item id is 7 is attached to the game whose revision is 7. Each
            // call replaces that game's children.
            game.UpdateChildren(gameDlcList.Where(dlcGame => dlcGame.GetParentItemId() == game.GetRevision()).ToList());
        }
    }

    public static ProductInstall FindItem(ItemDTO dto)
    {
        // Returns null when nothing matches. Because SyncItem stores dto.Id as the revision,
        // syncing the same DTO again finds the same entry.
        return LauncherSettingsService.Instance.GetGames()
                                      .FirstOrDefault(game => game.GetRevision() == dto.Id);
    }

    public static ProductInstall SyncItem(ItemDTO dto)
    {
        ProductInstall gameDlcItem = FindItem(dto);
        bool isNewGame;
        if (gameDlcItem == null)
        {
            // The new entry is not in the shared list yet; it is added only after its status has
            // been refreshed.
            gameDlcItem = GenerateNewGameItem(dto);
            isNewGame = true;
        }
        else
        {
            isNewGame = false;
        }

        SetParentIdForDlc(gameDlcItem, dto);

        gameDlcItem.SetItemInfo(dto);
        gameDlcItem.SetRevision(dto.Id);
        gameDlcItem.Initialize(dto.Title, dto.ItemEditionTitle);
        gameDlcItem.SetInstallTag(dto.ItemStringId);
        gameDlcItem.Description = dto.Description;
        gameDlcItem.SetIconUrl(dto.ImageIconUrl);
        // The flag passed in is the DTO's purchase flag. IsHidden reads it back below to decide
        // whether to queue a file check or a removal.
        gameDlcItem.SetHidden(dto.IsPurchased);

        // An empty or unparsable version clears the stored one, so a stale version is never kept.
        if (string.IsNullOrEmpty(dto.VersionStable))
        {
            gameDlcItem.VersionLatestStable = null;
        }
        else
        {
            try
            {
                gameDlcItem.VersionLatestStable = ReleaseVersion.Parse(dto.VersionStable);
            }
            catch (Exception)
            {
                gameDlcItem.VersionLatestStable = null;
                AppServices.GetLogger().Log("Incorrectly formatted game version: " + dto.VersionStable, LogLevel.Error);
            }
        }

        // Only game DTOs set an install root; other items keep whatever root they already have.
        if (dto is GameDTO gameDTO)
        {
            gameDlcItem.SetInstallRoot(gameDTO.GameKey);
        }

        try
        {
            gameDlcItem.VersionLatestExperimental = !string.IsNullOrEmpty(dto.VersionExperimental)
                                                        ? ReleaseVersion.Parse(dto.VersionExperimental)
                                                        : (ReleaseVersion?)null;
        }
        catch (Exception)
        {
            gameDlcItem.VersionLatestExperimental = null;
            AppServices.GetLogger().Log("Incorrectly formatted game version: " + dto.VersionExperimental, LogLevel.Error);
        }

        if (isNewGame)
        {
            // Only new entries that already report an installed version go through the recheck
            // logic.
            if (gameDlcItem.VersionInstalled != null)
            {
                // When a recheck is required, each such entry gets the install marker, which
                // qualifies it for the file check below.
                if (LauncherSettingsService.GetRecheckingRequired())
                {
                    AppServices.GetLogger().Log(string.Format("Reinstallation required: {0}", gameDlcItem), LogLevel.Important);
                    gameDlcItem.SetInstallMarker(true);
                }

                if (gameDlcItem.HasInstallMarker()
                    && gameDlcItem.IsHidden())
                {
                    // The nested background/UI-thread/background chain defers the install past the
                    // current dispatcher pass.
                    AppServices.GetDispatcher().RunInBackground(
                        () => AppServices.GetDispatcher().InvokeOnUiThread(
                            () => AppServices.GetDispatcher().RunInBackground(
                                () => GameInstallManager.CheckGameFiles(gameDlcItem, false))));
                }
            }
        }

        // Runs before the Status test below, which reads the refreshed value.
        GameInstallManager.RefreshStatus(gameDlcItem, false);

        if (isNewGame)
        {
            // FindItem cannot see a new entry until this point.
            LauncherSettingsService.Instance.GetGames().Add(gameDlcItem);
        }

        // Uses the same deferred chain as the file check; entries that are not hidden and not
        // installed are queued for removal.
        if (!gameDlcItem.IsHidden() && gameDlcItem.Status != App.Views.InstallState.Installed)
        {
            AppServices.GetDispatcher().RunInBackground(
                () => AppServices.GetDispatcher().InvokeOnUiThread(
                    () => AppServices.GetDispatcher().RunInBackground(
                        () => GameInstallManager.RemoveGame(gameDlcItem))));
        }

        return gameDlcItem;
    }

    public static void WriteItemInfoFile(ProductInstall gameItem)
    {
        var itemInfoFilePath = GetItemInfoFilePath(gameItem.EnsureInstallDirectory());
        // The previous copy is marked hidden, and .NET refuses to open a hidden file in create
        // mode, so deleting it first lets the new text be written.
        FileSystemHelper.DeleteFileSafe(itemInfoFilePath);

        var itemInfoText = Serializer.Serialize<ItemDTO>(gameItem.GetItemInfo(), KnownDtoTypes.Types);

        FileSystemHelper.WriteAllTextSafe(itemInfoFilePath, itemInfoText);
        File.SetAttributes(itemInfoFilePath, FileAttributes.Hidden);
    }

    public static void DeleteStagingDirectories(string path)
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        // Matches on the folder name only, ordinal and case-sensitive: ".staging-1" is deleted,
        // ".Staging-1" is kept.
        var subdirectories = Directory.GetDirectories(path)
                                      .Where(dir => Path.GetFileName(dir).StartsWith(".staging-",
                                                 StringComparison.Ordinal));
        foreach (var subdirectory in subdirectories)
        {
            FileSystemHelper.DeleteDirectoryTree(subdirectory);
        }
    }

    private static ProductInstall GenerateNewGameItem(ItemDTO itemDTO)
    {
        // Any ItemDTO that is neither a DLC nor a game gets a plain ProductInstall.
        if (itemDTO is DlcDTO)
        {
            return new ChildEntry();
        }

        if (itemDTO is GameDTO)
        {
            return new NovaGameItem();
        }

        return new ProductInstall();
    }

    private static string GetItemInfoFilePath(string installationPath)
    {
        return Path.Combine(installationPath, "item.info");
    }

    private static void SetParentIdForDlc(ProductInstall gameDlcItem, ItemDTO dto)
    {
        if (!(gameDlcItem is ChildEntry dlc))
        {
            return;
        }

        // Expects every ChildEntry to be synced from a DlcDTO; otherwise this cast throws
        // InvalidCastException.
        dlc.SetParentItemId(((DlcDTO)dto).ParentItemId);
    }
}
