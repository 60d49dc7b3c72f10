/*
 * Manages plugin package files for game installs. LoadPlugins reads every matching package from a
 * plugin subfolder of an install and hands the list to ItemStore.LoadModOrder.
 * InstallFromCommandLine takes a path from a launch argument and passes it to InstallPlugin.
 * InstallPlugin validates the file, finds the game it targets, copies it into that game's plugin
 * folder (asking first if another package is there) and then asks whether to enable it.
 * SetPluginEnabled records that choice through ItemStore.SaveModOrder. RegisterShellEntries writes
 * per-user registry keys that point at the running executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Views;
using Microsoft.Win32;

using System.IO;

public static class PluginInstaller
{
    public static List<ModInfo> LoadPlugins(ProductInstall install)
    {
        // InstallPlugin builds its target path from the same folder resource, so installed files
        // land where this method looks.
        var folder = Path.Combine(install.GetInstallDirectory(), ResourceStrings.Get(-2135209329));
        if (!Directory.Exists(folder))
        {
            // A missing folder gives an empty list, and LoadModOrder is not called.
            return new List<ModInfo>();
        }

        // Files are kept only if their names end with one of two suffixes, compared
        // case-insensitively. The second suffix is the one InstallPlugin appends to target file
        // names.
        var pluginFiles = Directory.GetFiles(
            folder,
            ResourceStrings.Get(-2135205057),
            SearchOption.TopDirectoryOnly).Where(
            p => p.EndsWith(ResourceStrings.Get(-2135209493), StringComparison.InvariantCultureIgnoreCase)
                 || p.EndsWith(ResourceStrings.Get(-2135209234), StringComparison.InvariantCultureIgnoreCase)).ToList();

        var result = new List<ModInfo>();

        foreach (var pluginFile in pluginFiles)
        {
            // A package that fails to read is logged with its path and skipped, so the others
            // still load.
            try
            {
                result.Add(ModPackageReader.ReadPackage(pluginFile));
            }
            catch (Exception ex)
            {
                AppServices.GetLogger()
                      .LogException(ex, ResourceStrings.Get(-2135209340) + pluginFile);
            }
        }

        return ItemStore.LoadModOrder(install, result);
    }

    public static void InstallFromCommandLine()
    {
        var args = LaunchArguments.LoadArgs();
        var argument = args.FirstOrDefault(a => a.StartsWith(ResourceStrings.Get(-2135209221)));
        if (argument == null)
        {
            return;
        }

        // Everything after the first '=' is kept and single quotes are trimmed from both ends, so
        // x='C:\m\a.zip' becomes C:\m\a.zip. With no '=', IndexOf returns -1 and the whole
        // argument is used. Passing false means an existing target triggers a confirmation.
        InstallPlugin(argument.Substring(argument.IndexOf('=') + 1).Trim('\''), false);
    }

    public static void RegisterShellEntries()
    {
        // OpenSubKey returns null when the key is absent, so this method needs that key to exist
        // under the current user.
        using var registryKey =
            Registry.CurrentUser.OpenSubKey(
                ResourceStrings.Get(-2135209292),
                RegistryKeyPermissionCheck.ReadWriteSubTree);

        // The subkey is named with the same suffix used for installed plugin files.
        using var keyExtension = registryKey.CreateSubKey(ResourceStrings.Get(-2135209234));
        keyExtension.SetValue(
            string.Empty,
            ResourceStrings.Get(-2135209379),
            RegistryValueKind.String);

        var thisFileFullPath = FileSystemHelper.GetEntryAssemblyPath();
        using var keyCommand = registryKey.CreateSubKey(ResourceStrings.Get(-2135209345));
        keyCommand.SetValue(
            string.Empty,
            thisFileFullPath,
            RegistryValueKind.String);

        using var keyApplication = registryKey.CreateSubKey(ResourceStrings.Get(-2135209451));
        keyApplication.SetValue(
            string.Empty,
            LocalizedStrings.LocalizedText10(),
            RegistryValueKind.String);

        // The icon value is the entry assembly path wrapped in a prefix and a suffix.
        using var keyDefaultIcon = registryKey.CreateSubKey(ResourceStrings.Get(-2135209012));
        keyDefaultIcon.SetValue(
            string.Empty,
            ResourceStrings.Get(-2135201737) + FileSystemHelper.GetEntryAssemblyPath() + ResourceStrings.Get(-2135208973),
            RegistryValueKind.String);
    }

    public static void SetPluginEnabled(ProductInstall install, string filePath, bool isEnabled)
    {
        // Each call reloads all packages and the stored order from disk, so it works even if the
        // caller holds no list.
        var plugins = LoadPlugins(install);
        var plugin = plugins.FirstOrDefault(
            p => string.Equals(p.GetFilePath(), filePath, StringComparison.OrdinalIgnoreCase));
        if (plugin != null)
        {
            plugin.IsEnabled = isEnabled;
        }

        // The order is saved even when no plugin matched the path, in which case the list is
        // written back unchanged.
        ItemStore.SaveModOrder(install, plugins);
    }

    private static void ValidatePluginFile(string path)
    {
        // Both checks throw, and InstallPlugin catches the exception and shows the error dialog.
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(ResourceStrings.Get(-2135209064));
        }

        if (!ArchiveHelper.IsValidZipArchive(path))
        {
            throw new Exception(ResourceStrings.Get(-2135209044));
        }
    }

    private static void InstallPlugin(string path, bool overwrite)
    {
        try
        {
            ValidatePluginFile(path);
            var plugin = ModPackageReader.ReadPackage(path);

            // The host is the first configured game whose install tag equals the plugin's game
            // tag. If none matches, the thrown message names the plugin.
            var host = LauncherSettingsService.Instance.GetGames()
                                              .FirstOrDefault(g => g.GetInstallTag() == plugin.GetGameTag());
            if (host == null)
            {
                throw new Exception(string.Format(LocalizedStrings.LocalizedText82(), plugin.Title));
            }

            // The target is the host directory, then the plugin folder, then the plugin id plus
            // the suffix. For example, id abc becomes abc followed by that suffix.
            var targetPath = Path.Combine(
                host.GetInstallDirectory(),
                ResourceStrings.Get(-2135209329),
                plugin.GetId() + ResourceStrings.Get(-2135209234));

            // If the source already is the target file, the copy is skipped and a different log
            // line is written. The enable prompt still follows.
            if (!path.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
            {
                // When the target exists, the user is asked on the UI thread whether to replace
                // it. Confirming calls InstallPlugin again with overwrite true, and declining does
                // nothing.
                if (!overwrite && File.Exists(targetPath))
                {
                    try
                    {
                        var existingPlugin = ModPackageReader.ReadPackage(targetPath);
                        AppServices.GetDispatcher().InvokeOnUiThread(
                            () =>
                                {
                                    AppServices.GetDialogs().ShowDialog(
                                        LocalizedStrings.LocalizedText77(),
                                        string.Format(
                                            LocalizedStrings.LocalizedText76(),
                                            plugin.Title,
                                            plugin.Version,
                                            host.Title,
                                            Environment.NewLine,
                                            existingPlugin.Title,
                                            existingPlugin.Version),
                                        () => InstallPlugin(path, true),
                                        () => { },
                                        LocalizedStrings.LocalizedText97(),
                                        LocalizedStrings.LocalizedText13());
                                });
                        // Returning here means the success prompt is shown only by the confirmed
                        // recursive call.
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }

                // This is also reached when the existing target could not be read, because that
                // exception is swallowed.
                FileSystemHelper.CopyFileSafe(path, targetPath, true);
                AppServices.GetLogger().Log(
                    ResourceStrings.Get(-2135209141) + plugin.GetGameTag() + ResourceStrings.Get(-2135209152)
                    + plugin.Version + ResourceStrings.Get(-2135209121) + plugin.GetGameTag()
                    + ResourceStrings.Get(-2135209109),
                    LogLevel.Info);
            }
            else
            {
                AppServices.GetLogger().Log(
                    ResourceStrings.Get(-2135209141) + plugin.GetGameTag() + ResourceStrings.Get(-2135209152)
                    + plugin.Version + ResourceStrings.Get(-2135209121) + plugin.GetGameTag()
                    + ResourceStrings.Get(-2135209099),
                    LogLevel.Info);
            }

            // Either button records the choice through SetPluginEnabled: the first button enables
            // the plugin, the second disables it. Both then open the host's mod list.
            AppServices.GetDispatcher().InvokeOnUiThread(
                () =>
                    {
                        AppServices.GetDialogs().ShowDialog(
                            LocalizedStrings.LocalizedText79(),
                            string.Format(
                                LocalizedStrings.LocalizedText78(),
                                plugin.Title,
                                plugin.Version,
                                host.Title,
                                Environment.NewLine),
                            () =>
                                {
                                    SetPluginEnabled(host, targetPath, true);
                                    GameInstallManager.ShowModList(host);
                                },
                            () =>
                                {
                                    SetPluginEnabled(host, targetPath, false);
                                    GameInstallManager.ShowModList(host);
                                },
                            LocalizedStrings.LocalizedText97(),
                            LocalizedStrings.LocalizedText13());
                    });
        }
        catch (Exception ex)
        {
            // This catches failures from validation, reading, a missing host or copying. The log
            // gets the full path, while the message shows the file name without extension and the
            // exception text.
            AppServices.GetLogger().LogException(ex, ResourceStrings.Get(-2135209199) + path);
            AppServices.GetDispatcher().InvokeOnUiThread(
                () =>
                    {
                        AppServices.GetDialogs().ShowMessage(
                            LocalizedStrings.LocalizedText81(),
                            string.Format(
                                LocalizedStrings.LocalizedText80(),
                                Path.GetFileNameWithoutExtension(path),
                                Environment.NewLine,
                                ex.Message),
                            () => { },
                            ResourceStrings.Get(-2135200687),
                            false);
                    });
        }
    }
}
