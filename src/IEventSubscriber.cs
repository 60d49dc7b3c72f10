using System;

/// <summary>
/// Runs actions on a pool thread (RunInBackground) or on the UI thread, waiting for them (InvokeOnUiThread).
/// </summary>
internal interface IEventSubscriber
{
   void RunInBackground(Action action);

   void InvokeOnUiThread(Action action);
}
