using System;
using System.Windows.Threading;

using App.Views;

/// <summary>
///     Runs actions in the background and on the UI thread using
///     <see cref="Dispatcher" />
/// </summary>
public sealed class UiDispatcher : IEventSubscriber
{
    #region Fields

    /// <summary>
    ///     Dispatcher on which every UI call will be executed.
    /// </summary>
    private readonly Dispatcher dispatcher;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="UiDispatcher" /> class.
    /// </summary>
    /// <param name="dispatcher">Dispatcher on which every UI call will be executed.</param>
    public UiDispatcher(Dispatcher dispatcher)
    {
        this.dispatcher = dispatcher;
    }

    #endregion // Constructors and Destructors

    #region Public Methods and Operators

    /// <summary>
    ///     Executes <see cref="System.Action" /> on the thread pool and reports package errors to the user.
    /// </summary>
    public void RunInBackground(Action action)
    {
        // The action runs on a pool thread; only PackageException is caught, so any other
        // exception escapes the work item.
        System.Threading.ThreadPool.QueueUserWorkItem(
            state =>
                {
                    try
                    {
                        action();
                    }
                    catch (PackageException ex)
                    {
                        AppServices.GetLogger().LogException(ex, ResourceStrings.Get(-2135214040));
                        // The error dialog must be created on the UI thread, so it is sent through
                        // the dispatcher; the pool thread waits until it has been shown.
                        this.InvokeOnUiThread(
                            () => AppServices.GetDialogs().ShowMessage(
                                LocalizedStrings.LocalizedText19(),
                                string.Format(
                                    LocalizedStrings.LocalizedText18(),
                                    ex.GetSource().Title,
                                    ex.GetDetail().ToLower(),
                                    Environment.NewLine),
                                null,
                                ResourceStrings.Get(-2135200687),
                                false));
                    }
                });
    }

    /// <summary>
    ///     Executes <see cref="System.Action" /> in <see cref="dispatcher" />
    /// </summary>
    /// <param name="action">
    ///     <see cref="System.Action" />
    ///     to be executed on <see cref="dispatcher" />
    /// </param>
    public void InvokeOnUiThread(Action action)
    {
        // Invoke is synchronous: the caller blocks until the action has run on the dispatcher's
        // thread, and calling it from that same thread runs the action directly.
        this.dispatcher.Invoke(action);
    }

    #endregion
}
