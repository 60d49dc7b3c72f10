internal static class AppServices
{
    private static ILogger loggerInstance;

    private static IEventSubscriber notifierInstance;

    private static IDialogService storeInstance;

    public static ILogger GetLogger()
    {
        return loggerInstance;
    }

    public static void SetLogger(ILogger value)
    {
        loggerInstance = value;
    }

    public static IEventSubscriber GetNotifier()
    {
        return notifierInstance;
    }

    public static void SetNotifier(IEventSubscriber value)
    {
        notifierInstance = value;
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
