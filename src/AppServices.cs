/// <summary>
/// Holds process-wide logger, event dispatcher and dialog service references in static fields, each
/// read and written through a plain getter and setter with no locking, null check or default, so
/// every getter returns null until its setter has run.
/// </summary>
internal static class AppServices
{
    private static ILogger loggerInstance;

    private static IEventSubscriber dispatcherInstance;

    private static IDialogService dialogsInstance;

    /// <summary>
    /// DownloadJob and FeedLoader call Log on this result without checking it, so SetLogger must
    /// run before they do.
    /// </summary>
    public static ILogger GetLogger()
    {
        return loggerInstance;
    }

    public static void SetLogger(ILogger value)
    {
        loggerInstance = value;
    }

    public static IEventSubscriber GetDispatcher()
    {
        return dispatcherInstance;
    }

    public static void SetDispatcher(IEventSubscriber value)
    {
        dispatcherInstance = value;
    }

    public static IDialogService GetDialogs()
    {
        return dialogsInstance;
    }

    public static void SetDialogs(IDialogService value)
    {
        dialogsInstance = value;
    }
}
