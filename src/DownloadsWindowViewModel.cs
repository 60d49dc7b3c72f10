/*
 * Builds the downloads panel and a close command for the downloads window. Running the command
 * raises the close-request event for handlers added with AddCloseRequested; with none added it
 * does nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Expression.Interactivity.Core;

/// <summary>
/// View model of the downloads window; it owns the downloads panel and exposes closing the window as a command.
/// </summary>
public sealed class DownloadsWindowViewModel : DependencyObject, INotifyPropertyChanged
{
    #region Fields

    private EventHandler windowCloseRequest;

    #endregion

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Public Properties

    public ICommand CommandClose { get; private set; }

    /// <summary>
    /// Downloads list view model object.
    /// </summary>
    public DownloadsPanel DownloadsListViewModel { get; private set; }

    #endregion

    #region Constructors and Destructors

    public DownloadsWindowViewModel()
    {
        // The panel registers for queue changes as soon as it is created.
        this.DownloadsListViewModel = new DownloadsPanel();
        this.CommandClose = new ActionCommand(this.OnCommandCloseExecute);
    }

    #endregion

    #region Public Methods and Operators

    public void AddCloseRequested(EventHandler eventHandler)
    {
        this.windowCloseRequest += eventHandler;
    }

    public void RemoveCloseRequested(EventHandler eventHandler)
    {
        this.windowCloseRequest -= eventHandler;
    }

    #endregion

    #region Methods

    protected void OnPropertyChanged(string name)
    {
        var handler = this.PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(name));
    }

    private void OnCommandCloseExecute()
    {
        // The handler is copied to a local first, so a handler removed between the null check and
        // the call cannot cause a null call.
        var handler = this.windowCloseRequest;
        if (handler == null)
        {
            return;
        }

        handler(this, EventArgs.Empty);
    }

    #endregion
}
