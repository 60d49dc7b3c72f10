using BelnoFen.Launcher.Win.Properties;

/// <summary>
/// Addresses on the download server, under the DownloadServerUrl setting:
/// a game's package is {base}{revision}/{version}.zip, a patch between two versions is
/// {base}{revision}/{from}_{to}.patch.
/// </summary>
internal static class UrlFactory
{
    /// <summary>
    /// The package of one version of the game with the given revision (its catalog id).
    /// </summary>
    public static string BuildPackageUrl(int revision, ReleaseVersion version)
    {
        return GetBaseUrl() + revision + "/" + version.ToString() + ".zip";
    }

    /// <summary>
    /// The patch that takes the game with the given revision from one version to another.
    /// </summary>
    public static string BuildPatchUrl(int revision, string fromVersion, string toVersion)
    {
        return GetBaseUrl() + revision + "/" + fromVersion + "_" + toVersion + ".patch";
    }

    private static string GetBaseUrl()
    {
        var baseUrl = Settings.GetInstance().DownloadServerUrl;
        return baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
    }
}
