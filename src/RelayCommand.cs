/*
 * An ICommand built from either a parameterless action or an action that takes the command
 * parameter. Execute hands the chosen action to the dispatcher's background runner and forwards
 * the parameter it was given. CanExecuteChanged subscriptions are stored in a delegate field
 * through lock-free compare-exchange loops, which mirror the ones FileLogger uses for its error
 * handlers.
 */
using System;
using System.Threading;
using System.Windows.Input;

/// <summary>
/// Runs its action later on the thread pool rather than inline; CanExecute is always true, so the
/// handlers added here are never raised by this class.
/// </summary>
public sealed class RelayCommand : ICommand
{
    /// <summary>
    /// Each constructor sets only one of these two fields; the other stays null.
    /// </summary>
    private Action action;

    private Action<object> actionWithParameter;

    private EventHandler canExecuteChangedHandlers;

    public RelayCommand(Action action)
    {
        this.action = action;
    }

    public RelayCommand(Action<object> actionWithParameter)
    {
        this.actionWithParameter = actionWithParameter;
    }

    public void Execute(object parameter)
    {
        // The parameter is captured by the lambda, so the value passed to Execute is the one the
        // action receives.
        AppServices.GetDispatcher().RunInBackground(() =>
                                            {
                                                // The parameter form wins when it is set; with the
                                                // parameterless constructor, the parameter is
                                                // ignored.
                                                if (this.actionWithParameter != null)
                                                {
                                                    this.actionWithParameter(parameter);
                                                }
                                                else
                                                {
                                                    this.action();
                                                }
                                            });
    }

    bool ICommand.CanExecute(object parameter)
    {
        return true;
    }

    /// <summary>
    /// Implemented explicitly, so subscribers reach it only through the ICommand interface.
    /// </summary>
    event EventHandler ICommand.CanExecuteChanged
    {
        add => this.AddCanExecuteChangedHandler(value);
        remove => this.RemoveCanExecuteChangedHandler(value);
    }

    private void AddCanExecuteChangedHandler(EventHandler handler)
    {
        // Swaps in the combined delegate only if the field still holds the value read; if another
        // thread changed it first, the loop tries again with that value.
        EventHandler initialHandler = this.canExecuteChangedHandlers;
        while (true)
        {
            var comparand = initialHandler;
            var resultHandler = (EventHandler)Delegate.Combine(comparand, handler);
            initialHandler = Interlocked.CompareExchange(ref this.canExecuteChangedHandlers, resultHandler, comparand);
            if (initialHandler == comparand)
            {
                return;
            }
        }
    }

    private void RemoveCanExecuteChangedHandler(EventHandler handler)
    {
        EventHandler initialHandler = this.canExecuteChangedHandlers;
        while (true)
        {
            var comparand = initialHandler;
            // Delegate.Remove takes out the last occurrence of the handler and leaves the list
            // unchanged if the handler is absent.
            var resultHandler = (EventHandler)Delegate.Remove(comparand, handler);
            initialHandler = Interlocked.CompareExchange(ref this.canExecuteChangedHandlers, resultHandler, comparand);
            if (initialHandler == comparand)
            {
                return;
            }
        }
    }
}
