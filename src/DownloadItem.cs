/*
 * Presents one DownloadJob to a WPF view as bindable text, progress and button visibility.
 * Assigning DownloadTask unhooks the five job callbacks from any previous job. It then copies the
 * new job's title, progress, speed, status and sizes into the properties and hooks the callbacks,
 * so later job changes flow into the same setters. Each setter raises PropertyChanged only when
 * its value actually changes. The cancel, pause and resume commands act back on the job, and
 * Dispose clears DownloadTask so the job stops calling into this object.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using App.Views;
using Microsoft.Expression.Interactivity.Core;

public sealed class DownloadItem : DependencyObject, IDisposable, INotifyPropertyChanged
{
    private ICommand commandCancel;

    private Visibility commandCancelVisibility;

    private ICommand commandPause;

    private Visibility commandPauseVisibility;

    private ICommand commandResume;

    private Visibility commandResumeVisibility;

    private DownloadJob downloadTask;

    private byte progress;

    /// <summary>
    /// These literals are what the view shows until a job is attached, and they stay in place when
    /// the parameterless constructor is used.
    /// </summary>
    private string sizeDownloaded = @"0 B";

    private string sizeTotal = @"0 B";

    private Visibility sizeVisibility;

    private string speed = @"0 B/s";

    private Visibility speedVisibility;

    private string status = @"Downloading";

    private string title = @"Untitled bundle";

    /// <summary>
    /// Assigns through the DownloadTask setter so the initial copy and handler hookup happen; the
    /// commands created afterwards all act on the stored job.
    /// </summary>
    public DownloadItem(DownloadJob job)
    {
        this.DownloadTask = job;

        this.CommandCancel = new ActionCommand(this.CommandCancelHandler);
        this.CommandPause = new ActionCommand(this.CommandPauseHandler);
        this.CommandResume = new RelayCommand(this.CommandResumeHandler);
    }

    /// <summary>
    /// Leaves the job and the three commands null, and every Visibility field at its default value,
    /// which is Visible.
    /// </summary>
    public DownloadItem()
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ICommand CommandCancel
    {
        get { return this.commandCancel; }
        private set { this.commandCancel = value; }
    }

    public Visibility CommandCancelVisibility
    {
        get { return this.commandCancelVisibility; }

        set
        {
            if (value == this.commandCancelVisibility)
            {
                return;
            }

            this.commandCancelVisibility = value;
            this.OnPropertyChanged();
        }
    }

    public ICommand CommandPause
    {
        get { return this.commandPause; }
        private set { this.commandPause = value; }
    }

    public Visibility CommandPauseVisibility
    {
        get { return this.commandPauseVisibility; }

        set
        {
            if (value == this.commandPauseVisibility)
            {
                return;
            }

            this.commandPauseVisibility = value;
            this.OnPropertyChanged();
        }
    }

    public ICommand CommandResume
    {
        get { return this.commandResume; }
        private set { this.commandResume = value; }
    }

    public Visibility CommandResumeVisibility
    {
        get { return this.commandResumeVisibility; }

        set
        {
            if (value == this.commandResumeVisibility)
            {
                return;
            }

            this.commandResumeVisibility = value;
            this.OnPropertyChanged();
        }
    }

    public DownloadJob DownloadTask
    {
        get { return this.downloadTask; }

        private set
        {
            // Reassigning the same job returns early, so handlers are never added twice to one
            // job.
            if (ReferenceEquals(this.downloadTask, value))
            {
                return;
            }

            // Handlers are detached from the old job before the field is replaced; otherwise that
            // job would keep updating this item.
            if (this.downloadTask != null)
            {
                this.downloadTask.RemoveProgressHandler(this.Handler_DownloadTaskChangedProgress);

                this.downloadTask.RemoveStatusHandler(this.Handler_DownloadTaskChangedStatus);

                this.downloadTask.RemoveBytesTotalHandler(this.Handler_DownloadTaskChangedTotalBytes);

                this.downloadTask.RemoveBytesDoneHandler(this.Handler_DownloadTaskChangedDownloadedBytes);

                this.downloadTask.RemoveSpeedHandler(this.Handler_DownloadTaskChangedSpeed);
            }

            this.downloadTask = value;

            // A null job, as Dispose assigns, stops here and leaves the displayed values as they
            // were.
            if (this.downloadTask == null)
            {
                return;
            }

            this.Title = this.downloadTask.Title;
            this.Progress = this.downloadTask.Progress;
            // GetSpeed is multiplied by 1024 before formatting, so a value of 2 is shown as the
            // formatted size of 2048 bytes followed by "/s".
            this.Speed = FileFormat.FormatByteSize(1024L * this.downloadTask.GetSpeed()) + @"/s";
            this.UpdateStatus();


            // A total that is zero or negative is shown as the literal "0 B" instead of being
            // formatted.
            this.SizeTotal = this.downloadTask.GetBytesTotal() > 0
                ? FileFormat.FormatByteSize(this.downloadTask.GetBytesTotal())
                : @"0 B";
            this.UpdateSizeVisibility();

            this.SizeDownloaded = FileFormat.FormatByteSize(this.downloadTask.GetBytesDone());

            // Subscription comes last, after the current values are copied, so the properties are
            // set before any callbacks arrive.
            this.downloadTask.AddProgressHandler(this.Handler_DownloadTaskChangedProgress);

            this.downloadTask.AddStatusHandler(this.Handler_DownloadTaskChangedStatus);

            this.downloadTask.AddBytesTotalHandler(this.Handler_DownloadTaskChangedTotalBytes);

            this.downloadTask.AddBytesDoneHandler(
                this.Handler_DownloadTaskChangedDownloadedBytes);

            this.downloadTask.AddSpeedHandler(this.Handler_DownloadTaskChangedSpeed);
        }
    }

    public byte Progress
    {
        get { return this.progress; }

        set
        {
            if (value == this.progress)
            {
                return;
            }

            this.progress = value;
            this.OnPropertyChanged();
        }
    }

    public string SizeDownloaded
    {
        get { return this.sizeDownloaded; }

        set
        {
            if (value == this.sizeDownloaded)
            {
                return;
            }

            this.sizeDownloaded = value;
            this.OnPropertyChanged();
        }
    }

    public string SizeTotal
    {
        get { return this.sizeTotal; }

        set
        {
            if (value == this.sizeTotal)
            {
                return;
            }

            this.sizeTotal = value;
            this.OnPropertyChanged();
        }
    }

    public Visibility SizeVisibility
    {
        get { return this.sizeVisibility; }

        set
        {
            if (value == this.sizeVisibility)
            {
                return;
            }

            this.sizeVisibility = value;
            this.OnPropertyChanged();
        }
    }

    public string Speed
    {
        get { return this.speed; }

        set
        {
            if (value == this.speed)
            {
                return;
            }

            this.speed = value;
            this.OnPropertyChanged();
        }
    }

    public Visibility SpeedVisibility
    {
        get { return this.speedVisibility; }

        set
        {
            if (value == this.speedVisibility)
            {
                return;
            }

            this.speedVisibility = value;
            this.OnPropertyChanged();
        }
    }

    public string Status
    {
        get { return this.status; }

        set
        {
            if (value == this.status)
            {
                return;
            }

            this.status = value;
            this.OnPropertyChanged();
        }
    }

    public string Title
    {
        get { return this.title; }

        set
        {
            if (value == this.title)
            {
                return;
            }

            this.title = value;
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Maps each listed state to the label shown in the view; any state not listed falls through to
    /// "Idle".
    /// </summary>
    public static string GetStatusText(DownloadState status)
    {
        switch (status)
        {
            case DownloadState.Pending:
                return @"Waiting for server";

            case DownloadState.Failed:
                return @"Failed";

            case DownloadState.Cancelled:
                return @"Cancelled";

            case DownloadState.Complete:
                return @"Completed";

            case DownloadState.Preparing:
                return @"Preparing";

            case DownloadState.InProgress:
                return @"Downloading";

            case DownloadState.Paused:
                return @"Paused";

            default:
                return @"Idle";
        }
    }

    /// <summary>
    /// Setting DownloadTask to null runs the setter's detach step; nothing else is done to the job.
    /// </summary>
    public void Dispose()
    {
        this.DownloadTask = null;
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter raises the event for
    /// itself without passing a string.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// These handlers dereference downloadTask, so they need an item built with a job. Cancel and
    /// pause only set request flags on the job, while resume goes through the TaskManager instance.
    /// </summary>
    private void CommandCancelHandler()
    {
        this.downloadTask.SetCancelRequested(true);
    }

    private void CommandPauseHandler()
    {
        this.downloadTask.SetPauseRequested(true);
    }

    private void CommandResumeHandler()
    {
        TaskManager.GetInstance().ResumeTask(this.downloadTask);
    }

    private void Handler_DownloadTaskChangedDownloadedBytes(long bytes)
    {
        this.SizeDownloaded = FileFormat.FormatByteSize(bytes);
    }

    private void Handler_DownloadTaskChangedProgress(byte percentage)
    {
        this.Progress = percentage;
    }

    /// <summary>
    /// The displayed speed is read again from the job and formatted the same way as in the
    /// DownloadTask setter.
    /// </summary>
    private void Handler_DownloadTaskChangedSpeed(long speed)
    {
        this.Speed = FileFormat.FormatByteSize(1024L * this.downloadTask.GetSpeed()) + @"/s";
    }

    private void Handler_DownloadTaskChangedStatus(DownloadState status)
    {
        this.UpdateStatus();
    }

    /// <summary>
    /// Recomputes the total text and its visibility together, so a total that arrives after the job
    /// starts makes the size text appear.
    /// </summary>
    private void Handler_DownloadTaskChangedTotalBytes(long bytes)
    {
        this.SizeTotal = this.downloadTask.GetBytesTotal() > 0
            ? FileFormat.FormatByteSize(this.downloadTask.GetBytesTotal())
            : @"0 B";
        this.UpdateSizeVisibility();
    }

    private void UpdateStatus()
    {
        if (this.downloadTask == null)
        {
            return;
        }

        // Visibility follows the state. InProgress shows speed, pause and cancel; Paused shows
        // resume and cancel; every other state collapses all four.
        var status = this.downloadTask.Status;

        this.Status = GetStatusText(status);

        this.SpeedVisibility = status == DownloadState.InProgress
            ? Visibility.Visible
            : Visibility.Collapsed;

        this.CommandPauseVisibility = status == DownloadState.InProgress
            ? Visibility.Visible
            : Visibility.Collapsed;

        this.CommandResumeVisibility = status == DownloadState.Paused
            ? Visibility.Visible
            : Visibility.Collapsed;

        this.CommandCancelVisibility = status == DownloadState.InProgress ||
                                       status == DownloadState.Paused
                                           ? Visibility.Visible
                                           : Visibility.Collapsed;
    }

    /// <summary>
    /// Hidden, unlike the Collapsed used for the buttons, keeps the size text's layout space while
    /// the total is unknown.
    /// </summary>
    private void UpdateSizeVisibility()
    {
        this.SizeVisibility = (this.downloadTask.GetBytesTotal() > 0)
                                  ? Visibility.Visible
                                  : Visibility.Hidden;
    }
}
