/*
 * Defines ten install states, valued 0 to 9, from not installed through patching.
 */
namespace App.Views
{
   public enum InstallState
   {
      NotInstalled = 0,
      Downloading = 1,
      DownloadingPaused = 2,
      Installing = 3,
      Installed = 4,
      Checking = 5,
      Repair = 6,
      Corrupt = 7,
      Updating = 8,
      Patching = 9
   }
}
