/*
 * Backs the home screen. It exposes commands for signing out, the downloads window, a help dialog
 * and four social links, and it keeps bindable download counters and the signed-in login in step
 * with shared services. The constructor first seeds UserLogin and the counters, then subscribes to
 * sign-in changes and to the task queue's change event. Each queue change re-attaches a status
 * handler to every queued job. Status changes are marshalled to the UI thread, where
 * UpdateDownloadsCount recomputes the counts from the queue. Dispose detaches these handlers from
 * the shared services.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Views;
using Microsoft.Expression.Interactivity.Core;

#pragma warning disable

public sealed class HomeViewModel : DependencyObject, IDisposable, INotifyPropertyChanged
{
    private Visibility downloadsVisibility = Visibility.Collapsed;

    private ushort downloadsCountActive;

    private ushort downloadsCountTotal;

    private bool isDisposed, isDownloadsButtonEnabled;

    private string userLogin = String.Empty;

    private string versionText = "1.1.0.0";

    public HomeViewModel()
    {
        this.CommandLogout = new ActionCommand(
            () =>
            {
                // The cast to FileRecord? makes the null select that SetValue overload; the
                // command itself does nothing more.
                LauncherSettingsService.Instance.SetValue((FileRecord?)null);
            });

        this.CommandOpenDownloads = new ActionCommand(DialogWindow.ShowOrActivate);
        this.CommandHelp = new ActionCommand(() =>
                                             {
                                                 // The help content is built fresh on each run: a
                                                 // wrap panel 350 wide holding the wrapped help text,
                                                 // then a link whose caption and Url both come from
                                                 // localized strings, then the literal "/launcher"
                                                 // text.
                                                 var wrapPanel = new WrapPanel
                                                                 {
                                                                     MaxWidth = 350
                                                                 };
                                                 wrapPanel.Children.Add(new TextBlock
                                                                        {
                                                                            Text
                                                                                = LocalizedStrings.LocalizedText53(),
                                                                            TextWrapping = TextWrapping.Wrap
                                                                        });
                                                 wrapPanel.Children.Add(new LinkLabel
                                                                        {
                                                                            Text =
                                                                                LocalizedStrings.LocalizedText51(),
                                                                            MaxWidth = 350,
                                                                            Url = LocalizedStrings.LocalizedText52()
                                                                        });
                                                 wrapPanel.Children.Add(new TextBlock
                                                                        {
                                                                            Text = "/launcher"
                                                                        });

                                                 // Shows the panel under a localized title with an
                                                 // empty callback; the three remaining arguments are
                                                 // passed as null.
                                                 AppServices.GetDialogs().ShowDialog(
                                                                    LocalizedStrings.LocalizedText54(),
                                                                    wrapPanel,
                                                                    () => { },
                                                                    null,
                                                                    null,
                                                                    null);
                                             });

        // Seeding UserLogin before subscribing makes the property correct even if no sign-in
        // change is ever raised.
        this.OnCurrentUserChanged();
        LauncherSettingsService.Instance.AddSignInChanged(new EventHandler(this.OnCurrentUserChanged));
        // The download counters follow the queue and each of its jobs until Dispose.
        this.OnDownloadsChanged(null, EventArgs.Empty);
        TaskManager.GetInstance().GetTasks().AddChangedHandler(this.OnDownloadsChanged);
        // Assigns the same text the field starts with; unlike the other properties, VersionText
        // raises no PropertyChanged.
        this.VersionText = "1.1.0.0";
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ICommand CommandHelp { get; private set; }

    public ICommand CommandLogout { get; private set; }

    public ICommand CommandOpenDownloads { get; private set; }

    /// <summary>
    /// Each read of these four properties builds a new ActionCommand, which opens the matching
    /// Consts address through Process.Start.
    /// </summary>
    public ICommand CommandSocialFacebook { get { return new ActionCommand(() => this.OpenUrl(Consts.SocialFacebook)); } }

    public ICommand CommandSocialForums { get { return new ActionCommand(() => this.OpenUrl(Consts.SocialForums)); } }

    public ICommand CommandSocialTwitter { get { return new ActionCommand(() => this.OpenUrl(Consts.SocialTwitter)); } }

    public ICommand CommandSocialYoutube { get { return new ActionCommand(() => this.OpenUrl(Consts.SocialYoutube)); } }

    /// <summary>
    /// The counters hold 0 to 65535. These setters, like the others here, skip both the assignment
    /// and the notification when the value is unchanged.
    /// </summary>
    public ushort DownloadsCountActive
    {
        get { return this.downloadsCountActive; }
        set
        {
            if (value == this.downloadsCountActive)
            {
                return;
            }

            this.downloadsCountActive = value;
            this.OnPropertyChanged("DownloadsCountActive");
        }
    }

    public ushort DownloadsCountTotal
    {
        get { return this.downloadsCountTotal; }
        set
        {
            if (value == this.downloadsCountTotal)
            {
                return;
            }

            this.downloadsCountTotal = value;
            this.OnPropertyChanged("DownloadsCountTotal");
        }
    }

    public Visibility DownloadsVisibility
    {
        get { return this.downloadsVisibility; }

        set
        {
            if (value == this.downloadsVisibility)
            {
                return;
            }

            this.downloadsVisibility = value;
            this.OnPropertyChanged("DownloadsVisibility");
        }
    }

    public bool IsDownloadsButtonEnabled
    {
        get { return this.isDownloadsButtonEnabled; }
        set
        {
            if (value == this.isDownloadsButtonEnabled)
            {
                return;
            }

            this.isDownloadsButtonEnabled = value;
            this.OnPropertyChanged("IsDownloadsButtonEnabled");
        }
    }

    public string UserLogin
    {
        get { return this.userLogin; }
        set
        {
            if (value == this.userLogin)
            {
                return;
            }

            this.userLogin = value;
            this.OnPropertyChanged("UserLogin");
        }
    }

    public string VersionText
    {
        get { return this.versionText; }
        set { this.versionText = value; }
    }

    public void Dispose()
    {
        // A second call returns at once, so the handlers are removed no more than once.
        if (this.isDisposed)
        {
            return;
        }

        this.isDisposed = true;

        // Removal passes a new EventHandler over the same method and instance, the same form the
        // constructor used to add it.
        LauncherSettingsService.Instance.RemoveSignInChanged(new EventHandler(this.OnCurrentUserChanged));
        TaskManager.GetInstance().GetTasks().RemoveChangedHandler(this.OnDownloadsChanged);
        // Only jobs still in the queue at this moment have the status handler taken off.
        foreach (var job in TaskManager.GetInstance().GetTasks().GetJobs())
        {
            job.RemoveStatusHandler(this.OnDownloadStatusChanged);
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // Copying the event to a local before the null check means that a handler removed between
        // the check and the call cannot leave a null to invoke.
        var handler = this.PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Adapter with the EventHandler signature, so the sign-in event can reach the parameterless
    /// overload.
    /// </summary>
    private void OnCurrentUserChanged(object sender, EventArgs e)
    {
        this.OnCurrentUserChanged();
    }

    private void OnCurrentUserChanged()
    {
        this.UserLogin = LauncherSettingsService.Instance.UserLogin;
    }

    /// <summary>
    /// Runs on the UI side, as the queue raises its changes there. Removing the status handler
    /// before adding it keeps it on each job once.
    /// </summary>
    private void OnDownloadsChanged(object sender, EventArgs e)
    {
        foreach (var job in TaskManager.GetInstance().GetTasks().GetJobs())
        {
            job.RemoveStatusHandler(this.OnDownloadStatusChanged);
            job.AddStatusHandler(this.OnDownloadStatusChanged);
        }

        this.UpdateDownloadsCount();
    }

    /// <summary>
    /// A job's status also changes on the download thread, so the counters are set on the UI side.
    /// </summary>
    private void OnDownloadStatusChanged(DownloadState status)
    {
        // The status value is not read; the counts are always recomputed from the whole queue.
        AppServices.GetDispatcher().InvokeOnUiThread(this.UpdateDownloadsCount);
    }

    private void UpdateDownloadsCount()
    {
        var tasks = TaskManager.GetInstance().GetTasks();
        // In an unchecked context, a count above 65535 wraps in these casts; for example, 65536
        // becomes 0.
        this.DownloadsCountActive = (ushort)tasks.CountActiveJobs();
        this.DownloadsCountTotal = (ushort)tasks.GetJobs().Count;
        // Visibility follows the total, not the active count. With 3 jobs of which 0 are active,
        // the area stays Visible; only an empty queue collapses it.
        this.DownloadsVisibility = this.DownloadsCountTotal > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OpenUrl(string url)
    {
        Process.Start(url);
    }
}
