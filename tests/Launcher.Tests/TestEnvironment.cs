using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sets up what App2's start sets up, with the WPF dispatcher and dialogs replaced by doubles:
/// the data folders lie in a fresh temporary folder, actions run at once, messages are recorded.
/// </summary>
internal static class TestEnvironment
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));

    public static readonly RecordingDialogs Dialogs = new RecordingDialogs();

    static TestEnvironment()
    {
        // Read once by ResourceKeys.DataFolder, so it is set before the app's types are touched.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "appdata"));
        AppServices.SetDispatcher(new ImmediateDispatcher());
        AppServices.SetDialogs(Dialogs);
        AppServices.SetLogger(new FileLogger("Logs", LogLevel.Debug));
        LauncherSettingsService.SetDataFolderPath(Path.Combine(Root, "data"));
        // xunit runs the tests in a domain of its own, whose unload comes before the process exits (if that is seen at all).
        AppDomain.CurrentDomain.ProcessExit += (s, e) => CleanUp();
        AppDomain.CurrentDomain.DomainUnload += (s, e) => CleanUp();
    }

    /// <summary>Makes sure the environment is set and clears the recorded messages.</summary>
    public static void Init()
    {
        Dialogs.Messages.Clear();
    }

    /// <summary>At exit: stops the download thread, deletes Root, and the app's temp folder when empty.</summary>
    private static void CleanUp()
    {
        try
        {
            TaskManager.GetInstance().Dispose();
        }
        catch (Exception)
        {
        }

        try
        {
            Directory.Delete(Root, true);
        }
        catch (Exception)
        {
        }

        try
        {
            // Not recursive: fails (and is left) unless the folder is empty.
            Directory.Delete(Path.Combine(Path.GetTempPath(), "BelnoFen"));
        }
        catch (Exception)
        {
        }
    }
}

internal sealed class ImmediateDispatcher : IEventSubscriber
{
    public void RunInBackground(Action action) => action();

    public void InvokeOnUiThread(Action action) => action();
}

internal sealed class RecordingDialogs : IDialogService
{
    public readonly List<string> Messages = new List<string>();

    /// <summary>Whether a shown dialog is answered by its confirm action (else by its cancel action).</summary>
    public bool Confirm = true;

    public int ShutdownCount;

    public void ShutdownApplication() => ShutdownCount++;

    public void ShowDialog(string title, string text, Action onConfirm, Action onCancel, string confirmText, string cancelText)
    {
        Messages.Add(title + ": " + text);
        (Confirm ? onConfirm : onCancel)?.Invoke();
    }

    public void ShowDialog(string title, object content, Action onConfirm, Action onCancel, string confirmText, string cancelText)
    {
        ShowDialog(title, content?.ToString(), onConfirm, onCancel, confirmText, cancelText);
    }

    public void ShowDialog(object content) => Messages.Add(content?.ToString());

    public void ShowMessage(string title, string text, Action onClose, string closeText, bool isTextSelectable)
    {
        Messages.Add(title + ": " + text);
        onClose?.Invoke();
    }

    public void ShowMessage(string title, object content, Action onClose, string closeText)
    {
        ShowMessage(title, content?.ToString(), onClose, closeText, false);
    }
}
