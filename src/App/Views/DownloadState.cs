/*
 * Defines seven download states, each with a fixed explicit numeric value.
 */
namespace App.Views
{
   public enum DownloadState
   {
      Pending = 0,
      Failed = 1,
      Cancelled = 2,
      Complete = 3,
      Preparing = 4,
      InProgress = 5,
      Paused = 6
   }
}
