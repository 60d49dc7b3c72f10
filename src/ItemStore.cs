using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Keeps the order and the enabled set of a game's mods in a file in the game's directory: one
/// line per mod id, in order, starting with '+' when enabled and '-' when not.
/// </summary>
public static class ItemStore
{
    /// <summary>
    /// Returns the mods in the saved order with their saved enabled state. Mods the file does not
    /// list follow in the given order and keep their default state; listed ids with no mod are
    /// skipped. Without a file the mods are returned as given.
    /// </summary>
    public static List<ModInfo> LoadModOrder(ProductInstall install, List<ModInfo> mods)
    {
        string path = GetFilePath(install);
        if (!File.Exists(path))
        {
            return mods;
        }

        var remaining = new List<ModInfo>(mods);
        var result = new List<ModInfo>();
        foreach (string line in File.ReadAllLines(path))
        {
            if (line.Length < 2)
            {
                continue;
            }

            string id = line.Substring(1);
            ModInfo mod = remaining.FirstOrDefault(m => m.GetId() == id);
            if (mod == null)
            {
                continue;
            }

            mod.IsEnabled = line[0] == '+';
            remaining.Remove(mod);
            result.Add(mod);
        }

        result.AddRange(remaining);
        return result;
    }

    /// <summary>
    /// Writes the mods in the given order, replacing the previous file.
    /// </summary>
    public static void SaveModOrder(ProductInstall install, IEnumerable<ModInfo> mods)
    {
        FileSystemHelper.WriteAllTextSafe(
            GetFilePath(install),
            string.Join(Environment.NewLine, mods.Select(mod => (mod.IsEnabled ? "+" : "-") + mod.GetId())));
    }

    private static string GetFilePath(ProductInstall install)
    {
        return Path.Combine(install.GetInstallDirectory(), "mods.order");
    }
}
