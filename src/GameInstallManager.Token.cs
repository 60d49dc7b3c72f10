using System;

/// <summary>
/// The part of GameInstallManager that checks the stored sign-in before a game is used.
/// </summary>
public static partial class GameInstallManager
{
    /// <summary>
    /// Signs in silently with the stored token and the game's key; the callback gets true only for
    /// Success. Without a stored token it gets false at once.
    /// </summary>
    public static void VerifyMasterToken(ProductInstall game, Action<bool> callback)
    {
        FileRecord? masterToken = LauncherSettingsService.Instance.GetValue();
        if (!masterToken.HasValue)
        {
            callback(false);
            return;
        }

        AccountLogin.Login(
            ItemXmlSerializer.ToXml(masterToken.Value),
            game.GetInstallRoot(),
            result => callback(result == AccountLogin.LogonResult.Success));
    }
}
