/*
 * Opens a named auto-reset event so that separate launcher processes can signal each other. The
 * constructor logs an error when the name already existed. It then waits on the event
 * indefinitely; each signal runs a thread-pool callback that may exit the process, then brings the
 * main window forward and starts a command-line install on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using App.Views;

internal sealed class SingleInstanceGuard
{
	private EventWaitHandle wakeEvent;
	private string name;

	public SingleInstanceGuard(string eventName)
	{
		name = eventName;

		bool createdNew;
		wakeEvent = new EventWaitHandle(false,
									EventResetMode.AutoReset,
									eventName,
									out createdNew);

		if (!createdNew)
		{
			AppServices.GetLogger().Log("Mutex isn't unique: ", LogLevel.Error);
		}

		// The last argument is false, so the wait re-arms after every signal instead of firing
		// once. With an infinite timeout, timedOut is never true.
		ThreadPool.RegisterWaitForSingleObject(wakeEvent, WaitOrTimerCallback, null, Timeout.Infinite, false);
	}

	private static void WaitOrTimerCallback(object state, bool timedOut)
	{
		AppServices.GetLogger().Log("Event triggered, another instance of launcher has started", LogLevel.Info);
		SingleInstance.ExitIfRequested();

		// The callback runs on a thread-pool thread, so window work is queued onto the WPF
		// dispatcher. Any exception there is swallowed.
		Application.Current.Dispatcher.BeginInvoke(new Action(delegate
		{
			try
			{
				Application.Current.MainWindow.Activate();
				ItemsView.GetCurrent().InstallFromCommandLine();
			}
			catch
			{
				// no specific action required
			}
		}));
	}
}
