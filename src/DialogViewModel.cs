using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using App.Views;

using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Expression.Interactivity.Core;

/// <summary>
/// The dialog view model.
/// </summary>
public sealed class DialogViewModel : DependencyObject, INotifyPropertyChanged
{
    /// <summary>
    /// The cancel.
    /// </summary>
    public readonly Action CancelAction;

    /// <summary>
    /// The ok.
    /// </summary>
    public readonly Action OkAction;

    /// <summary>
    /// The command cancel.
    /// </summary>
    private ICommand commandCancel;

    /// <summary>
    /// The command ok.
    /// </summary>
    private ICommand commandOk;

    /// <summary>
    /// The content.
    /// </summary>
    private FrameworkElement content;

    /// <summary>
    /// The horizontal alignment buttons.
    /// </summary>
    private HorizontalAlignment horizontalAlignmentButtons = HorizontalAlignment.Stretch;

    /// <summary>
    /// The ok button column.
    /// </summary>
    private int okButtonColumn;

    /// <summary>
    /// The text cancel.
    /// </summary>
    private string textCancel;

    /// <summary>
    /// The text ok.
    /// </summary>
    private string textOk;

    /// <summary>
    /// The text title.
    /// </summary>
    private string textTitle;

    /// <summary>
    /// The visibility cancel.
    /// </summary>
    private Visibility visibilityCancel;

    private event EventHandler Closed;

    /// <summary>
    /// The property changed.
    /// </summary>
    private PropertyChangedEventHandler propertyChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="DialogViewModel"/> class.
    /// </summary>
    /// <param name="textTitle">
    /// The text title.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <param name="ok">
    /// The ok.
    /// </param>
    /// <param name="cancel">
    /// The cancel.
    /// </param>
    public DialogViewModel(string textTitle, FrameworkElement content, Action ok = null, Action cancel = null)
    {
        this.TextTitle = textTitle;

        this.Content = content;

        this.OkAction = ok;
        this.CancelAction = cancel;

        this.TextOk = LocalizedStrings.LocalizedText14();
        this.TextCancel = LocalizedStrings.LocalizedText09();
        this.VisibilityCancel = Visibility.Visible;

        this.CommandOk = new ActionCommand(
            () =>
                {
                    this.RaiseClosed();
                    ok?.Invoke();
                });

        if (cancel != null)
        {
            this.CommandCancel = new ActionCommand(
                () =>
                    {
                        this.RaiseClosed();
                        cancel();
                    });
        }
        else
        {
            this.VisibilityCancel = Visibility.Collapsed;
        }
    }

    public void AddClosedHandler(EventHandler value)
    {
        EventHandler eventHandler = this.Closed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.Closed, combined, comparand);
        }
        while (eventHandler != comparand);
    }

    public void RemoveClosedHandler(EventHandler value)
    {
        EventHandler eventHandler = this.Closed;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.Closed, remaining, comparand);
        }
        while (eventHandler != comparand);
    }

    /// <summary>
    /// The property changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = propertyChangedEventHandler;
                PropertyChangedEventHandler combined =
                    (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                propertyChangedEventHandler = Interlocked.CompareExchange(
                    ref this.propertyChanged,
                    combined,
                    comparand);
            }
            while (propertyChangedEventHandler != comparand);
        }

        remove
        {
            PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = propertyChangedEventHandler;
                PropertyChangedEventHandler remaining =
                    (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                propertyChangedEventHandler = Interlocked.CompareExchange(
                    ref this.propertyChanged,
                    remaining,
                    comparand);
            }
            while (propertyChangedEventHandler != comparand);
        }
    }

    /// <summary>
    /// Gets or sets the command cancel.
    /// </summary>
    public ICommand CommandCancel
    {
        get
        {
            return this.commandCancel;
        }

        set
        {
            if (ReferenceEquals(value, this.commandCancel))
            {
                return;
            }

            this.commandCancel = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135214964));
        }
    }

    /// <summary>
    /// Gets or sets the command ok.
    /// </summary>
    public ICommand CommandOk
    {
        get
        {
            return this.commandOk;
        }

        set
        {
            if (ReferenceEquals(value, this.commandOk))
            {
                return;
            }

            this.commandOk = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135214960));
        }
    }

    /// <summary>
    /// Gets or sets the content.
    /// </summary>
    public FrameworkElement Content
    {
        get
        {
            return this.content;
        }

        set
        {
            if (ReferenceEquals(value, this.content))
            {
                return;
            }

            this.content = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135214944));
        }
    }

    /// <summary>
    /// Gets or sets the horizontal alignment buttons.
    /// </summary>
    public HorizontalAlignment HorizontalAlignmentButtons
    {
        get
        {
            return this.horizontalAlignmentButtons;
        }

        set
        {
            if (value == this.horizontalAlignmentButtons)
            {
                return;
            }

            this.horizontalAlignmentButtons = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135214926));
        }
    }

    /// <summary>
    /// Gets or sets the ok button column.
    /// </summary>
    public int OkButtonColumn
    {
        get
        {
            return this.okButtonColumn;
        }

        set
        {
            if (value == this.okButtonColumn)
            {
                return;
            }

            this.okButtonColumn = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135215023));
        }
    }

    /// <summary>
    /// Gets or sets the text cancel.
    /// </summary>
    public string TextCancel
    {
        get
        {
            return this.textCancel;
        }

        set
        {
            if (value == this.textCancel)
            {
                return;
            }

            this.textCancel = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135215004));
        }
    }

    /// <summary>
    /// Gets or sets the text ok.
    /// </summary>
    public string TextOk
    {
        get
        {
            return this.textOk;
        }

        set
        {
            if (value == this.textOk)
            {
                return;
            }

            this.textOk = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135215093));
        }
    }

    /// <summary>
    /// Gets or sets the text title.
    /// </summary>
    public string TextTitle
    {
        get
        {
            return this.textTitle;
        }

        set
        {
            if (value == this.textTitle)
            {
                return;
            }

            this.textTitle = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135215098));
        }
    }

    /// <summary>
    /// Gets or sets the visibility cancel.
    /// </summary>
    public Visibility VisibilityCancel
    {
        get
        {
            return this.visibilityCancel;
        }

        set
        {
            if (value == this.visibilityCancel)
            {
                return;
            }

            this.visibilityCancel = value;
            this.RaisePropertyChanged(ResourceStrings.Get(-2135215082));

            var isCancelVisible = value == Visibility.Visible;
            this.OkButtonColumn = isCancelVisible ? 0 : 1;
            this.HorizontalAlignmentButtons = isCancelVisible ? HorizontalAlignment.Stretch : HorizontalAlignment.Center;
        }
    }

    /// <summary>
    /// The raise property changed.
    /// </summary>
    /// <param name="propertyName">
    /// The property name.
    /// </param>
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler propertyChangedLocal = this.propertyChanged;
        if (propertyChangedLocal == null)
        {
            return;
        }

        propertyChangedLocal(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The raise closed.
    /// </summary>
    private void RaiseClosed()
    {
        var closedCopy = this.Closed;
        if (closedCopy == null)
        {
            return;
        }

        closedCopy(this, EventArgs.Empty);
    }
}
