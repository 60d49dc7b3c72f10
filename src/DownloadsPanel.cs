/*
 * Keeps a UI-bound list of download items in step with the shared download queue obtained from
 * TaskManager. The constructor fills the list once and registers for queue changes. Each change
 * rebuilds the whole list, newest job first, and sets two visibility properties so either the list
 * or an empty placeholder shows. Dispose unregisters the handler, after which the panel stops
 * updating.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

public sealed class DownloadsPanel : DependencyObject, IDisposable, INotifyPropertyChanged
{
    private bool disposed;

    /// <summary>
    /// Starts Collapsed, while the empty-state field defaults to Visible; BuildList in the
    /// constructor then sets both.
    /// </summary>
    private Visibility visibilityDownloadsList = Visibility.Collapsed;

    private Visibility visibilityDownloadsListEmpty;

    public DownloadsPanel()
    {
        this.DownloadsList = new ObservableCollection<DownloadItem>();
        this.BuildList();

        TaskManager.GetInstance().GetTasks().AddChangedHandler(this.OnQueueChanged);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<DownloadItem> DownloadsList { get; private set; }

    public Visibility VisibilityDownloadsList
    {
        get { return this.visibilityDownloadsList; }
        set
        {
            // An unchanged value raises no PropertyChanged, so rebuilds that keep the same state
            // do not notify bindings.
            if (value == this.visibilityDownloadsList)
            {
                return;
            }

            this.visibilityDownloadsList = value;
            this.OnPropertyChanged("VisibilityDownloadsList");
        }
    }

    public Visibility VisibilityDownloadsListEmpty
    {
        get { return this.visibilityDownloadsListEmpty; }
        set
        {
            if (value == this.visibilityDownloadsListEmpty)
            {
                return;
            }

            this.visibilityDownloadsListEmpty = value;
            this.OnPropertyChanged("VisibilityDownloadsListEmpty");
        }
    }

    public void Dispose()
    {
        // Calls after the first do nothing, so the handler is removed only once.
        if (this.disposed)
        {
            return;
        }

        this.disposed = true;
        TaskManager.GetInstance().GetTasks().RemoveChangedHandler(this.OnQueueChanged);
    }

    protected void OnPropertyChanged(string name)
    {
        var handler = this.PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(name));
    }

    private void OnQueueChanged(object sender, EventArgs e)
    {
        this.BuildList();
    }

    private void BuildList()
    {
        // The list is cleared and refilled on every change rather than updated item by item; each
        // job gets a new DownloadItem wrapper.
        this.DownloadsList.Clear();

        var jobs = TaskManager.GetInstance().GetTasks().GetJobs();

        // Reversed so the most recently added job is shown first.
        foreach (var job in jobs.Reverse())
        {
            this.DownloadsList.Add(new DownloadItem(job));
        }

        var hasAny = jobs.Any();
        this.VisibilityDownloadsList = hasAny ? Visibility.Visible : Visibility.Collapsed;
        this.VisibilityDownloadsListEmpty = hasAny ? Visibility.Collapsed : Visibility.Visible;
    }
}
