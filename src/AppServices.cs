internal static class AppServices
{
    private static ILogger loggerInstance;

    private static IEventSubscriber dispatcherInstance;

    private static IDialogService storeInstance;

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

    public static IDialogService GetStore()
    {
        return storeInstance;
    }

    public static void SetStore(IDialogService value)
    {
        storeInstance = value;
    }
}
