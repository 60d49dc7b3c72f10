using System;
using System.IO;
using System.Linq;

/// <summary>
/// Finds a game's executable. The token decoder of this class (AntitamperDeserialize) is the
/// stand-in's part in stubs/.
/// </summary>
public static partial class ExecutableLocator
{
    /// <summary>
    /// The first executable directly in the directory, by name; null when the directory is missing
    /// or holds none.
    /// </summary>
    public static string FindExecutable(string directory)
    {
        if (!Directory.Exists(directory))
        {
            return null;
        }

        return Directory.GetFiles(directory, "*.exe", SearchOption.TopDirectoryOnly)
                        .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                        .FirstOrDefault();
    }
}
