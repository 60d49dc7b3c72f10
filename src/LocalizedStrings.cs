/// <summary>
/// The launcher's user-facing texts (English). Placeholders {0}, {1} ... match the arguments each
/// caller formats the text with.
/// </summary>
public static class LocalizedStrings
{
    // Progress titles of a game item.
    public static string LocalizedText01() { return "Checking files"; }

    public static string LocalizedText02() { return "Downloading"; }

    public static string LocalizedText03() { return "Download paused"; }

    public static string LocalizedText04() { return "Installing"; }

    public static string LocalizedText05() { return "Patching"; }

    public static string LocalizedText06() { return "Repairing"; }

    public static string LocalizedText08() { return "Updating"; }

    // Common buttons.
    public static string LocalizedText09() { return "Cancel"; }

    public static string LocalizedText13() { return "No"; }

    public static string LocalizedText14() { return "OK"; }

    public static string LocalizedText97() { return "Yes"; }

    // Name of the mod package file type in the shell.
    public static string LocalizedText10() { return "Launcher mod package"; }

    public static string LocalizedText11() { return "Retry"; }

    // Not enough disk space: {0} = required size, {1} = drive.
    public static string LocalizedText41() { return "At least {0} of free space is needed on drive {1}. Please free some space and press Retry."; }

    public static string LocalizedText42() { return "Not enough disk space"; }

    // Download titles: {0} = game, {1} = version; {1} -> {2} = from and to version.
    public static string LocalizedText12() { return "{0} {1}"; }

    public static string LocalizedText15() { return "{0} patch {1} -> {2}"; }

    // Package error: {0} = game, {1} = detail, {2} = new line.
    public static string LocalizedText18() { return "An error occurred with {0}: {1}.{2}Please try again."; }

    public static string LocalizedText19() { return "Package error"; }

    // Game list failed to load.
    public static string LocalizedText20() { return "Please check your internet connection and try again."; }

    public static string LocalizedText21() { return "The list of games could not be loaded."; }

    public static string LocalizedText23() { return "Close"; }

    public static string LocalizedText25() { return "Retry"; }

    public static string LocalizedText26() { return "Connection error"; }

    // Download or patch failed: {0} = game.
    public static string LocalizedText27() { return "The update of {0} could not be applied. Do you want to download the full game instead?"; }

    public static string LocalizedText28() { return "{0} could not be downloaded. Please check your internet connection and try again."; }

    public static string LocalizedText29() { return "Download"; }

    public static string LocalizedText30() { return "Download failed"; }

    // Unhandled error; the exception follows on the next line.
    public static string LocalizedText33() { return "Unexpected error"; }

    public static string LocalizedText34() { return "An unexpected error occurred and the launcher will close. Details:"; }

    // Files in use: {0} = new line, {1} = program names, one a line.
    public static string LocalizedText35() { return "End programs"; }

    public static string LocalizedText36() { return "Some files cannot be updated because these programs are using them. Close them and press Retry, or end them now.{0}{1}"; }

    public static string LocalizedText37() { return "Files in use"; }

    public static string LocalizedText38() { return "Retry"; }

    // Downloaded package unusable: {0} = game.
    public static string LocalizedText39() { return "The downloaded package of {0} could not be used. Please try again."; }

    public static string LocalizedText40() { return "Installation failed"; }

    // File check: {0} = game.
    public static string LocalizedText43() { return "Some files of {0} are missing or damaged. Please repair the game."; }

    public static string LocalizedText44() { return "Check failed"; }

    public static string LocalizedText49() { return "All files of {0} are in order."; }

    public static string LocalizedText50() { return "Check complete"; }

    // Update check: {0} = game, {1} = installed version.
    public static string LocalizedText47() { return "{0} is not installed."; }

    public static string LocalizedText48() { return "Not installed"; }

    public static string LocalizedText87() { return "{0} is up to date (version {1})."; }

    public static string LocalizedText88() { return "No update available"; }

    // Help dialog: text, link text, link address, title.
    public static string LocalizedText51() { return "https://support.example.com"; }

    public static string LocalizedText52() { return "https://support.example.com/launcher"; }

    public static string LocalizedText53() { return "If you have a problem with the launcher, please visit our support site: "; }

    public static string LocalizedText54() { return "Help"; }

    // No package for the selected branch: {0} = game.
    public static string LocalizedText55() { return "No experimental version of {0} is available."; }

    public static string LocalizedText56() { return "No stable version of {0} is available."; }

    public static string LocalizedText57() { return "Version not available"; }

    // Install failed: {0} = game, {1} = error.
    public static string LocalizedText58() { return "{0} could not be installed: {1}"; }

    public static string LocalizedText59() { return "Installation failed"; }

    // Sign-in errors.
    public static string LocalizedText60() { return "This account is blocked."; }

    public static string LocalizedText61() { return "This account is not activated yet. Please check your e-mail."; }

    public static string LocalizedText62() { return "Could not connect to the server. Please check your internet connection."; }

    public static string LocalizedText63() { return "Too many failed attempts. Please wait a while and try again."; }

    public static string LocalizedText64() { return "Sign-in failed. Please try again later."; }

    public static string LocalizedText65() { return "Sign-in failed"; }

    public static string LocalizedText66() { return "The server is not available. Please try again later."; }

    public static string LocalizedText67() { return "Wrong e-mail or password."; }

    // Mod already installed: {0} {1} = new mod and version, {2} = game, {3} = new line, {4} {5} = installed mod and version.
    public static string LocalizedText76() { return "Install the mod {0} {1} for {2}?{3}It replaces the installed mod {4} {5}."; }

    public static string LocalizedText77() { return "Mod already installed"; }

    // Mod installed: {0} {1} = mod and version, {2} = game, {3} = new line.
    public static string LocalizedText78() { return "The mod {0} {1} has been installed for {2}.{3}Do you want to enable it?"; }

    public static string LocalizedText79() { return "Mod installed"; }

    // Mod install failed: {0} = file name, {1} = new line, {2} = error.
    public static string LocalizedText80() { return "The mod {0} could not be installed.{1}{2}"; }

    public static string LocalizedText81() { return "Mod installation failed"; }

    // {0} = mod.
    public static string LocalizedText82() { return "No installed game found for the mod {0}."; }

    // Already current: {0} = game, {1} = version, {2} = "experimental" or "stable".
    public static string LocalizedText84() { return "{0} is already at version {1}, the latest {2} version."; }

    public static string LocalizedText85() { return "Up to date"; }

    // Patch failed; the error message follows.
    public static string LocalizedText89() { return "The update could not be applied: "; }

    public static string LocalizedText90() { return "Update failed"; }

    // Uninstall: {0} = game.
    public static string LocalizedText91() { return "Do you really want to uninstall {0}?"; }

    public static string LocalizedText92() { return "Uninstall"; }

    // Update: {0} = game, {1} = version.
    public static string LocalizedText93() { return "Do you want to update {0} to version {1}?"; }

    public static string LocalizedText94() { return "Update"; }

    public static string LocalizedText95() { return "The installed version of {0} is newer than {1}. Do you want to change to version {1}?"; }

    public static string LocalizedText96() { return "Change version"; }
}
