using System;
using System.Threading;

/// <summary>
/// One running launcher: the first start holds a named mutex and listens on a named event through
/// SingleInstanceGuard. A later start saves its arguments, wakes the first and exits; a start that
/// must replace the running copy asks it to exit and waits for the mutex.
/// </summary>
internal static class SingleInstance
{
	private const string BaseName = "Launcher-7d1f3c52-9b4e-4a61-8f0d-2c6e5a9b1f47";

	// Held by the thread that called Start for the life of the process.
	private static Mutex mutex;

	private static EventWaitHandle exitRequest;

	private static SingleInstanceGuard guard;

	/// <summary>
	/// True when this copy now holds the single-instance slot. False when another copy runs: it has
	/// been handed this start's arguments and woken, and this copy should exit.
	/// </summary>
	public static bool Start()
	{
		mutex = new Mutex(false, GetName(ConnectionType.Local, "mutex"));
		if (!TryAcquire(mutex, 0))
		{
			LaunchArguments.SaveArgs();
			Wake(ConnectionType.Local);
			return false;
		}

		exitRequest = new EventWaitHandle(false, EventResetMode.AutoReset, GetName(ConnectionType.Local, "exit"));
		guard = new SingleInstanceGuard(GetName(ConnectionType.Local, "event"));
		return true;
	}

	/// <summary>
	/// Asks a running copy to exit and waits up to the given time for it. True when no other copy
	/// holds the slot (any more).
	/// </summary>
	public static bool WaitForExit(int milliseconds, ConnectionType connectionType)
	{
		using (var other = new Mutex(false, GetName(connectionType, "mutex")))
		{
			if (!TryAcquire(other, 0))
			{
				using (var request = new EventWaitHandle(false, EventResetMode.AutoReset, GetName(connectionType, "exit")))
				{
					request.Set();
				}

				Wake(connectionType);
				if (!TryAcquire(other, milliseconds))
				{
					return false;
				}
			}

			other.ReleaseMutex();
			return true;
		}
	}

	/// <summary>
	/// Called when another start woke this copy: if that start asked this copy to exit, it shuts
	/// down through the dialog service, as App2 does.
	/// </summary>
	public static void ExitIfRequested()
	{
		if (exitRequest == null || !exitRequest.WaitOne(0))
		{
			return;
		}

		AppServices.GetLogger().Log("Another instance of launcher asked this one to exit", LogLevel.Info);
		AppServices.GetDialogs().ShutdownApplication();
	}

	private static string GetName(ConnectionType connectionType, string suffix)
	{
		return (connectionType == ConnectionType.Global ? @"Global\" : @"Local\") + BaseName + "-" + suffix;
	}

	private static bool TryAcquire(Mutex handle, int milliseconds)
	{
		try
		{
			return handle.WaitOne(milliseconds);
		}
		catch (AbandonedMutexException)
		{
			// The copy that held it ended without releasing it: the slot is ours now.
			return true;
		}
	}

	private static void Wake(ConnectionType connectionType)
	{
		EventWaitHandle wakeEvent;
		if (EventWaitHandle.TryOpenExisting(GetName(connectionType, "event"), out wakeEvent))
		{
			using (wakeEvent)
			{
				wakeEvent.Set();
			}
		}
	}
}
