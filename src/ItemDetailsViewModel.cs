/*
 * Presents one installable product to a WPF details view. It mirrors the attached ProductInstall's
 * title, versions, progress and icon as change-notifying properties, and turns its install state
 * into a set of panel and status-mark visibilities. Assigning ItemInfo is the hub: it copies the
 * item's current values, subscribes handlers to ten item events, and builds commands bound to that
 * item which forward to GameInstallManager or open confirmation dialogs. Later item events feed
 * back into ApplyVersionInfo, UpdateAppStatus, LoadIconAsync and the download view model, so the
 * view follows the item without polling. Setting ItemInfo to null, which Dispose does, detaches
 * those handlers; most handlers and UpdateAppStatus read itemInfo without a null check, so they
 * rely on an item being attached.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using App.Views;

/// <summary>
/// Although it derives from DependencyObject, every bindable value here is a plain CLR property
/// that raises PropertyChanged, so bindings depend on that event rather than on dependency
/// properties.
/// </summary>
public sealed class ItemDetailsViewModel : DependencyObject,
                                           IDisposable,
                                           INotifyPropertyChanged
{
    /// <summary>
    /// A single brush lives for the view model's whole life. LoadIconAsync only swaps its
    /// ImageSource, which is why IconImageBrush is get-only and raises no change of its own.
    /// </summary>
    private readonly ImageBrush iconImageBrush = new();

    /// <summary>
    /// Wraps the item's current download; it stays null when the item has none.
    /// </summary>
    private DownloadItem currentDownloadingViewModel;

    /// <summary>
    /// The parenthesised placeholder texts are what bindings show until an item is assigned and its
    /// values are copied in.
    /// </summary>
    private string description = "(Description)";
    private string editionTitle = "(Edition?)";

    /// <summary>
    /// True when the attached item is a ChildEntry; it decides how IsPreferExperimentalVersions
    /// applies a new value.
    /// </summary>
    private bool isDlc;

    /// <summary>
    /// Kept in step with the item by UpdateAppStatus, which writes this field directly and raises
    /// the change itself, bypassing the setter's DLC dialog.
    /// </summary>
    private bool isPreferExperimentalVersions;

    /// <summary>
    /// The item being shown; null before assignment and after Dispose. Only the ItemInfo setter
    /// should change it, so that event handlers are attached and detached in pairs.
    /// </summary>
    private ProductInstall itemInfo;

    private byte progress;

    private string progressTitle = "(ProgressTitle?)";

    private string title = "(Title?)";

    private string versionInstalled = "(Version: unavailable)";

    private string versionLatestExperimental = "(Latest exp: unavailable)";

    private string versionLatestStable = "(Latest stable: unavailable)";

    /// <summary>
    /// All visibility fields start at default(Visibility), which is Visible, so every panel shows
    /// until UpdateAppStatus first runs from the ItemInfo setter.
    /// </summary>
    private Visibility visibilityCanUninstall;

    private Visibility visibilityPanelCorrupt;

    private Visibility visibilityPanelDetails;

    private Visibility visibilityPanelDetailsApplication;

    private Visibility visibilityPanelDownloadProgress;

    private Visibility visibilityPanelInstall;

    private Visibility visibilityPanelProgress;

    private Visibility visibilityPanelPurchase;

    private Visibility visibilityStatusMark;

    private Visibility visibilityStatusMarkCross;

    private Visibility visibilityStatusMarkTick;

    private Visibility visibilityStatusMarkUpdate;

    /// <summary>
    /// Chaining to the parameterless constructor first means CommandShowProgressDetails exists
    /// before the item is attached.
    /// </summary>
    public ItemDetailsViewModel(ProductInstall itemInfo)
        : this()
    {
        this.ItemInfo = itemInfo;
    }

    /// <summary>
    /// Only the progress-details command is created here; every other command stays null until
    /// ItemInfo is set to an item.
    /// </summary>
    public ItemDetailsViewModel()
    {
        this.CommandShowProgressDetails =
            new Microsoft.Expression.Interactivity.Core.ActionCommand(this.CommandShowProgressDetailsHandler);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ICommand CommandCheck { get; set; }

    public ICommand CommandCreateDebugDump { get; set; }

    public ICommand CommandEditMods { get; private set; }

    public ICommand CommandInstallExperimental { get; set; }

    public ICommand CommandInstallStable { get; set; }

    public ICommand CommandOpenFolderInstallation { get; set; }

    public ICommand CommandOpenFolderLogs { get; set; }

    public ICommand CommandOpenFolderMods { get; set; }

    public ICommand CommandOpenFolderSaves { get; set; }

    public ICommand CommandOpenFolderScreenshots { get; set; }

    public ICommand CommandPurchase { get; set; }

    public ICommand CommandRefreshFromServer { get; set; }

    public ICommand CommandRepair { get; set; }

    public ICommand CommandRun { get; set; }

    public ICommand CommandShowProgressDetails { get; private set; }

    public ICommand CommandUninstall { get; set; }

    public ICommand CommandUpdate { get; set; }

    public DownloadItem CurrentDownloadingViewModel
    {
        get => this.currentDownloadingViewModel;
        set
        {
            // Compared by reference, so a new wrapper for the same download still counts as a
            // change.
            if (ReferenceEquals(value, this.currentDownloadingViewModel))
            {
                return;
            }

            this.currentDownloadingViewModel = value;
            this.RaisePropertyChanged(nameof(this.CurrentDownloadingViewModel));
        }
    }

    public string Description
    {
        get => description;
        set
        {
            if (value == description)
            {
                return;
            }

            description = value;
            this.RaisePropertyChanged(nameof(this.Description));
        }
    }

    public string EditionTitle
    {
        get => editionTitle;
        set
        {
            if (value == editionTitle)
            {
                return;
            }

            editionTitle = value;
            this.RaisePropertyChanged(nameof(this.EditionTitle));
        }
    }

    public ImageBrush IconImageBrush => this.iconImageBrush;

    public bool IsDlc
    {
        get => isDlc;
        set
        {
            if (this.isDlc == value)
            {
                return;
            }

            this.isDlc = value;
            this.RaisePropertyChanged(nameof(this.IsDlc));
        }
    }

    public bool IsPreferExperimentalVersions
    {
        get => isPreferExperimentalVersions;
        set
        {
            if (this.isPreferExperimentalVersions == value)
            {
                return;
            }

            // For DLC the choice is not stored here and no change is raised at once. After the
            // user confirms, the host game's preference is set on a background thread, and the
            // cancel action does nothing. The displayed value is corrected later, when
            // UpdateAppStatus reads PrefersExperimental from the item.
            if (this.isDlc)
            {
                // The cast relies on isDlc having been derived from this same item, which the
                // ItemInfo setter does with an is ChildEntry test.
                var parent = ((ChildEntry)this.itemInfo).GetParent();
                AppServices.GetDialogs().ShowDialog(
                    "DLC version",
                    "The version of this DLC will be changed to use the version of host game " + parent.Title + ".",
                    () => AppServices.GetDispatcher().RunInBackground(() => parent.SetPrefersExperimental(value)),
                    () => { },
                    LocalizedStrings.LocalizedText97(),
                    LocalizedStrings.LocalizedText13());
            }
            else
            {
                // For a standalone item the field changes first and then the item is told; with no
                // item attached, only the field and the notification change.
                this.isPreferExperimentalVersions = value;
                this.itemInfo?.SetPrefersExperimental(value);

                this.RaisePropertyChanged(nameof(this.IsPreferExperimentalVersions));
            }
        }
    }

    public ProductInstall ItemInfo
    {
        get => itemInfo;
        set
        {
            // Re-assigning the same instance does nothing, so one item never gets its events
            // subscribed twice.
            if (ReferenceEquals(this.itemInfo, value))
            {
                return;
            }

            if (value is null)
            {
                // Null detaches every handler added below, in the same pairs, and leaves the
                // properties showing the old item's last values.
                if (this.itemInfo is not null)
                {
                    this.itemInfo.RemoveHiddenChanged(this.ItemInfo_OnStatusChanged);
                    this.itemInfo.RemoveStatusChanged(this.ItemInfo_OnStatusChanged);
                    this.itemInfo.RemoveProgressChanged(this.ItemInfo_OnProgress);
                    this.itemInfo.RemoveCurrentDownloadChanged(this.ItemInfo_OnCurrentDownloadChanged);
                    this.itemInfo.RemoveRefreshed(this.ItemInfo_OnRefreshed);
                    this.itemInfo.RemoveInstalledVersionChanged(this.ItemInfo_OnInstalledVersionChanged);
                    this.itemInfo.RemoveLatestExperimentalChanged(this.ItemInfo_OnLatestExperimentalChanged);
                    this.itemInfo.RemoveLatestStableChanged(this.ItemInfo_OnLatestStableChanged);
                    this.itemInfo.RemoveModListRequested(this.ItemInfo_OnModListRequested);
                    this.itemInfo.RemoveIconChanged(this.ItemInfo_OnIconChanged);
                }

                this.itemInfo = null;
                return;
            }

            // A previous item is detached first, so its events no longer update this view model.
            this.ItemInfo = null;

            this.itemInfo = value;

            // Set before anything else because IsPreferExperimentalVersions branches on it.
            this.IsDlc = this.itemInfo is ChildEntry;

            this.Title = this.itemInfo.Title;
            this.EditionTitle = this.itemInfo.EditionTitle;
            this.Description = this.itemInfo.Description;
            this.ApplyVersionInfo();
            // Progress restarts at 0; UpdateAppStatus below copies the item's real progress only
            // for busy states.
            this.Progress = 0;
            this.LoadIconAsync();

            // Only an item that already has a download gets a download view model here. After that,
            // ItemInfo_OnCurrentDownloadChanged keeps it in step with that download.
            if (this.itemInfo.GetCurrentDownload() is not null)
            {
                this.CurrentDownloadingViewModel = new(this.itemInfo.GetCurrentDownload());
            }

            // Hidden changes share the status handler because IsHidden feeds the panel choices in
            // UpdateAppStatus.
            this.itemInfo.AddHiddenChanged(this.ItemInfo_OnStatusChanged);
            this.itemInfo.AddStatusChanged(this.ItemInfo_OnStatusChanged);
            this.itemInfo.AddProgressChanged(this.ItemInfo_OnProgress);
            this.itemInfo.AddCurrentDownloadChanged(this.ItemInfo_OnCurrentDownloadChanged);
            this.itemInfo.AddRefreshed(this.ItemInfo_OnRefreshed);
            this.itemInfo.AddInstalledVersionChanged(this.ItemInfo_OnInstalledVersionChanged);
            this.itemInfo.AddLatestExperimentalChanged(this.ItemInfo_OnLatestExperimentalChanged);
            this.itemInfo.AddLatestStableChanged(this.ItemInfo_OnLatestStableChanged);
            this.itemInfo.AddModListRequested(this.ItemInfo_OnModListRequested);
            this.itemInfo.AddIconChanged(this.ItemInfo_OnIconChanged);

            // Each command lambda captures value, the item passed in, and not the field, so a
            // command built for one item keeps acting on that item even after ItemInfo changes.
            // The boolean arguments go to GameInstallManager exactly as written.
            this.CommandInstallStable =
                new RelayCommand(() => GameInstallManager.UpdateGame(value, false, true));

            this.CommandInstallExperimental =
                new RelayCommand(() => GameInstallManager.UpdateGame(value, true, true));

            this.CommandRun =
                new RelayCommand(
                    () => GameInstallManager.LaunchGame(value, false));

            this.CommandCheck =
                new RelayCommand(() => GameInstallManager.CheckGameFiles(value, true));

            this.CommandUninstall =
                new RelayCommand(
                    () => GameInstallManager.RemoveGame(value));

            this.CommandUpdate =
                new RelayCommand(() => GameInstallManager.CheckForUpdates(value));

            this.CommandPurchase =
                new RelayCommand(() => GameInstallManager.OpenStorePage(value));

            this.CommandRepair =
                new RelayCommand(
                    () => GameInstallManager.RepairGame(value, false));

            // This command ignores the item and asks the current ItemsView to schedule a reload of
            // its list.
            this.CommandRefreshFromServer =
                new RelayCommand(() => ItemsView.GetCurrent().ScheduleLoadItems());

            this.CommandOpenFolderMods =
                new RelayCommand(
                    () => GameInstallManager.OpenModsFolder(value));

            this.CommandOpenFolderSaves =
                new RelayCommand(
                    () => GameInstallManager.OpenSavesFolder(value));

            this.CommandOpenFolderLogs =
                new RelayCommand(
                    () => GameInstallManager.OpenLogsFolder(value));

            this.CommandOpenFolderScreenshots =
                new RelayCommand(
                    () => GameInstallManager.OpenScreenshotsFolder(value));

            this.CommandOpenFolderInstallation =
                new RelayCommand(
                    () => GameInstallManager.OpenGameFolder(value));

            this.CommandEditMods =
                new RelayCommand(
                    () => GameInstallManager.ShowModList(value));

            this.CommandCreateDebugDump =
                new RelayCommand(
                    () => GameInstallManager.CreateDebugDump(value));

            // The uninstall command left in place for bindings is this one, which goes through the
            // confirmation dialog in CommandUninstallHandler before removing anything.
            this.CommandUninstall = new Microsoft.Expression.Interactivity.Core.ActionCommand(() => this.CommandUninstallHandler(value));

            // Runs last so that it sees the item, its preference and its progress after all the
            // steps above.
            this.UpdateAppStatus();
        }
    }

    public byte Progress
    {
        get => progress;
        set
        {
            if (this.progress == value)
            {
                return;
            }

            this.progress = value;
            this.RaisePropertyChanged(nameof(this.Progress));
        }
    }

    public string ProgressTitle
    {
        get => this.progressTitle;
        set
        {
            // Stored upper-cased, so titles that differ only in case count as equal and raise
            // nothing; a null value throws here, before the comparison.
            value = value.ToUpperInvariant();
            if (this.progressTitle == value)
            {
                return;
            }

            this.progressTitle = value;
            this.RaisePropertyChanged(nameof(this.ProgressTitle));
        }
    }

    public string TextBuyItem { get; } = "BUY OR DOWNLOAD";

    public string Title
    {
        get => this.title;
        set
        {
            if (value == title)
            {
                return;
            }

            title = value;
            this.RaisePropertyChanged(nameof(this.Title));
        }
    }

    public string VersionInstalled
    {
        get => versionInstalled;
        set
        {
            if (value == this.versionInstalled)
            {
                return;
            }

            this.versionInstalled = value;
            this.RaisePropertyChanged(nameof(this.VersionInstalled));
        }
    }

    public string VersionLatestExperimental
    {
        get => versionLatestExperimental;
        set
        {
            if (value == this.versionLatestExperimental)
            {
                return;
            }

            this.versionLatestExperimental = value;
            this.RaisePropertyChanged(nameof(this.VersionLatestExperimental));
        }
    }

    public string VersionLatestStable
    {
        get => versionLatestStable;
        set
        {
            if (value == this.versionLatestStable)
            {
                return;
            }

            this.versionLatestStable = value;
            this.RaisePropertyChanged(nameof(this.VersionLatestStable));
        }
    }

    public Visibility VisibilityCanUninstall
    {
        get => this.visibilityCanUninstall;
        set
        {
            // This setter raises a change on every assignment, even with an unchanged value, and
            // UpdateAppStatus assigns it on every call.
            this.visibilityCanUninstall = value;
            this.RaisePropertyChanged(nameof(this.VisibilityCanUninstall));
        }
    }

    public Visibility VisibilityPanelCorrupt
    {
        get => this.visibilityPanelCorrupt;
        set
        {
            if (value == this.visibilityPanelCorrupt)
            {
                return;
            }

            this.visibilityPanelCorrupt = value;
            this.RaisePropertyChanged(nameof(this.VisibilityPanelCorrupt));
        }
    }

    public Visibility VisibilityPanelDetails
    {
        get => this.visibilityPanelDetails;
        set
        {
            if (value == this.visibilityPanelDetails)
            {
                return;
            }

            this.visibilityPanelDetails = value;
            this.RaisePropertyChanged(nameof(this.VisibilityPanelDetails));
        }
    }

    public Visibility VisibilityPanelDetailsApplication
    {
        get => this.visibilityPanelDetailsApplication;
        set
        {
            if (value == this.visibilityPanelDetailsApplication)
            {
                return;
            }

            this.visibilityPanelDetailsApplication = value;
            this.RaisePropertyChanged(nameof(this.VisibilityPanelDetailsApplication));
        }
    }

    public Visibility VisibilityPanelDownloadProgress
    {
        get => this.visibilityPanelDownloadProgress;
        set
        {
            if (value == this.visibilityPanelDownloadProgress)
            {
                return;
            }

            this.visibilityPanelDownloadProgress = value;
            this.RaisePropertyChanged(nameof(this.VisibilityPanelDownloadProgress));
        }
    }

    public Visibility VisibilityPanelInstall
    {
        get => this.visibilityPanelInstall;
        set
        {
            if (value == this.visibilityPanelInstall)
            {
                return;
            }

            this.visibilityPanelInstall = value;
            this.RaisePropertyChanged(nameof(this.VisibilityPanelInstall));
        }
    }

    public Visibility VisibilityPanelProgress
    {
        get => this.visibilityPanelProgress;
        set
        {
            if (value == this.visibilityPanelProgress)
            {
                return;
            }

            this.visibilityPanelProgress = value;
            this.RaisePropertyChanged(nameof(this.VisibilityPanelProgress));
        }
    }

    public Visibility VisibilityPanelPurchase
    {
        get => this.visibilityPanelPurchase;
        set
        {
            if (value == this.visibilityPanelPurchase)
            {
                return;
            }

            this.visibilityPanelPurchase = value;
            this.RaisePropertyChanged(nameof(this.VisibilityPanelPurchase));
        }
    }

    public Visibility VisibilityStatusMark
    {
        get => this.visibilityStatusMark;
        set
        {
            if (value == this.visibilityStatusMark)
            {
                return;
            }

            this.visibilityStatusMark = value;
            this.RaisePropertyChanged(nameof(this.VisibilityStatusMark));
        }
    }

    public Visibility VisibilityStatusMarkCross
    {
        get => this.visibilityStatusMarkCross;
        set
        {
            if (value == this.visibilityStatusMarkCross)
            {
                return;
            }

            this.visibilityStatusMarkCross = value;
            this.RaisePropertyChanged(nameof(this.VisibilityStatusMarkCross));
        }
    }

    public Visibility VisibilityStatusMarkTick
    {
        get => this.visibilityStatusMarkTick;
        set
        {
            if (value == this.visibilityStatusMarkTick)
            {
                return;
            }

            this.visibilityStatusMarkTick = value;
            this.RaisePropertyChanged(nameof(this.VisibilityStatusMarkTick));
        }
    }

    public Visibility VisibilityStatusMarkUpdate
    {
        get => this.visibilityStatusMarkUpdate;
        set
        {
            if (value == this.visibilityStatusMarkUpdate)
            {
                return;
            }

            this.visibilityStatusMarkUpdate = value;
            this.RaisePropertyChanged(nameof(this.VisibilityStatusMarkUpdate));
        }
    }

    public void Dispose()
    {
        // Detaching through the ItemInfo setter unsubscribes all item events, so the item no
        // longer calls back into this view model.
        this.ItemInfo = null;
    }

    protected void RaisePropertyChanged(string propertyName)
    {
        // Copying the delegate to a local first means a handler removed on another thread between
        // the check and the call cannot make the invocation hit null.
        var handler = this.PropertyChanged;
        if (handler is null)
        {
            return;
        }

        handler(this, new(propertyName));
    }

    private static Visibility BoolToVisibility(bool value)
    {
        // Collapsed rather than Hidden, so a hidden panel also gives up its layout space.
        return value ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ApplyVersionInfo()
    {
        // With no item it returns and leaves the current texts. Otherwise each version becomes
        // "(n/a)" when missing, or its text with a leading space; for example, a null
        // VersionLatestStable gives "(n/a)".
        var itemInfo = this.itemInfo;

        if (itemInfo is null)
        {
            return;
        }

        System.Nullable<ReleaseVersion> version = itemInfo.VersionInstalled;
        this.VersionInstalled = !version.HasValue ? "(n/a)" : " " + version;

        version = itemInfo.VersionLatestStable;
        this.VersionLatestStable = !version.HasValue ? "(n/a)" : " " + version;

        version = itemInfo.VersionLatestExperimental;
        this.VersionLatestExperimental = !version.HasValue ? "(n/a)" : " " + version;
    }

    /// <summary>
    /// This only prompts for an installed item. It assumes itemInfo is not null. There are three
    /// outcomes: an equal version gives an information message only when the item prefers
    /// experimental versions, a newer installed version offers to run CommandUpdate, and an older
    /// one offers ExecuteUpdate.
    /// </summary>
    private void CheckInstalledVersion()
    {
        var item = this.itemInfo;
        if (item.Status != InstallState.Installed)
        {
            return;
        }

        // The comparisons below use lifted nullable operators: == is true when both sides are
        // null, while > is false whenever either side is null. So an installed version with no
        // target version falls through to the last dialog, which offers ExecuteUpdate.
        System.Nullable<ReleaseVersion> targetVersion = item.GetTargetVersion();
        if (item.VersionInstalled == targetVersion)
        {
            if (item.PrefersExperimental())
            {
                AppServices.GetDialogs().ShowMessage(
                    LocalizedStrings.LocalizedText85(),
                    string.Format(LocalizedStrings.LocalizedText84(),
                                  item.Title,
                                  item.VersionInstalled,
                                  item.PrefersExperimental() ? "experimental" : "stable"),
                    null,
                    "OK",
                    false);
            }

            return;
        }

        if (item.VersionInstalled > targetVersion)
        {
            AppServices.GetDialogs().ShowDialog(
                LocalizedStrings.LocalizedText96(),
                string.Format(LocalizedStrings.LocalizedText95(), item.Title, targetVersion),
                () => this.CommandUpdate.Execute(null),
                () => { },
                LocalizedStrings.LocalizedText97(),
                LocalizedStrings.LocalizedText13());
            return;
        }

        // Reached when the installed version is older, or when the comparisons above were false
        // because one side is null.
        AppServices.GetDialogs().ShowDialog(
            LocalizedStrings.LocalizedText94(),
            string.Format(LocalizedStrings.LocalizedText93(), item.Title, targetVersion),
            this.ExecuteUpdate,
            () => { },
            LocalizedStrings.LocalizedText97(),
            LocalizedStrings.LocalizedText13());
    }

    private void CommandShowProgressDetailsHandler()
    {
        // Reads itemInfo without a null check, so it needs an item attached; outside the two
        // download states it does nothing.
        if (this.itemInfo.Status == InstallState.Downloading
            || this.itemInfo.Status == InstallState.DownloadingPaused)
        {
            DialogWindow.ShowOrActivate();
        }
    }

    /// <summary>
    /// Removal is queued on the thread pool only after the user confirms. The cancel action does
    /// nothing.
    /// </summary>
    private void CommandUninstallHandler(ProductInstall item)
    {
        // Both texts come from LocalizedStrings, with the item title filled into the message's
        // format placeholder.
        string title = LocalizedStrings.LocalizedText92();
        string message = string.Format(LocalizedStrings.LocalizedText91(), item.Title);

        AppServices.GetDialogs().ShowDialog(
            title,
            message,
            () => AppServices.GetDispatcher().RunInBackground(() => GameInstallManager.RemoveGame(item)),
            () => { },
            LocalizedStrings.LocalizedText97(),
            LocalizedStrings.LocalizedText13());
    }

    private void ExecuteUpdate()
    {
        // Gives the dialog a method group for CommandUpdate; the newer-version branch does the
        // same through an inline lambda.
        this.CommandUpdate.Execute(null);
    }

    /// <summary>
    /// A new DownloadItem is built on every change, even to the same download. The setter's
    /// reference check therefore still raises a change.
    /// </summary>
    private void ItemInfo_OnCurrentDownloadChanged(object sender, EventArgs e)
    {
        this.CurrentDownloadingViewModel = this.itemInfo.GetCurrentDownload() is null
                                               ? null
                                               : new(this.itemInfo.GetCurrentDownload());
    }

    private void ItemInfo_OnIconChanged()
    {
        this.LoadIconAsync();
    }

    private void ItemInfo_OnInstalledVersionChanged(object sender, EventArgs e)
    {
        // Status is refreshed too, so the tick and update marks, which come from IsUpToDate, are
        // recomputed together with the new version texts.
        this.ApplyVersionInfo();
        this.ItemInfo_OnStatusChanged(sender, e);
    }

    private void ItemInfo_OnModListRequested(object sender, EventArgs e)
    {
        // The popup window is created through InvokeOnUiThread rather than on whatever thread
        // raised the event.
        AppServices.GetDispatcher().InvokeOnUiThread(this.ShowModList);
    }

    private void ItemInfo_OnLatestExperimentalChanged(object sender, EventArgs e)
    {
        this.ApplyVersionInfo();
        this.ItemInfo_OnStatusChanged(sender, e);
    }

    private void ItemInfo_OnLatestStableChanged(object sender, EventArgs e)
    {
        this.ApplyVersionInfo();
        this.ItemInfo_OnStatusChanged(sender, e);
    }

    private void ItemInfo_OnProgress(byte progress)
    {
        // Copies the raw byte; the setter drops repeated values.
        this.Progress = progress;
    }

    private void ItemInfo_OnRefreshed(object sender, EventArgs e)
    {
        // UpdateAppStatus runs on the thread that raised the event, while the version check, which
        // shows dialogs, is marshalled to the UI thread.
        this.UpdateAppStatus();
        AppServices.GetDispatcher().InvokeOnUiThread(this.CheckInstalledVersion);
    }

    private void ItemInfo_OnStatusChanged(object sender, EventArgs eventArgs)
    {
        this.UpdateAppStatus();
    }

    /// <summary>
    /// Despite the name, a local icon is decoded on the calling thread. Only the fetch from
    /// GetIconUrl is handed to TaskManager.
    /// </summary>
    private void LoadIconAsync()
    {
        var item = this.itemInfo;
        // A local icon takes priority; the download path is used only when FindIcon returns null
        // or empty.
        var iconPath = item.FindIcon();
        if (!string.IsNullOrEmpty(iconPath))
        {
            // load application's icon
            var bitmapImage = new BitmapImage();
            using (var stream = FileSystemHelper.OpenReadSafe(iconPath))
            {
                bitmapImage.BeginInit();
                // OnLoad makes EndInit read the whole stream, so the image stays usable after the
                // using block closes the file.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
            }

            this.IconImageBrush.ImageSource = bitmapImage;
            return;
        }

        // Cleared first, so the previous icon does not linger while a download is pending or when
        // there is no URL at all.
        this.IconImageBrush.ImageSource = null;

        var url = item.GetIconUrl();
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        // Backslashes become forward slashes, both for the download and for the duplicate-task
        // lookup below.
        url = url.Replace(@"\", @"/");
        // A task for the same URL already running means a second request is skipped. The icon
        // arrives later through ItemInfo_OnIconChanged.
        if (TaskManager.GetInstance().HasTaskForUrl(url))
        {
            return;
        }

        // The download is stored under the install name plus ".icon"; the null arguments are
        // passed as written.
        TaskManager.GetInstance().CreateTask(null,
                                             "icon for " + item.Title,
                                             url,
                                             item.GetInstallName() + ".icon",
                                             null,
                                             file =>
                                             {
                                                 // The downloaded file is read, handed to the item,
                                                 // and then deleted. If SaveIcon throws, the
                                                 // file is not deleted.
                                                 var data = File.ReadAllBytes(file.FilePath);
                                                 item.SaveIcon(data);
                                                 File.Delete(file.FilePath);
                                             },
                                             null,
                                             null);
    }

    private void ShowModList()
    {
        AppServices.GetDialogs().ShowDialog(new PopupWindow(new MainViewModel(this.itemInfo)));
    }

    private void UpdateAppStatus()
    {
        // Needs an item attached, since Status is read without a null check. The first switch sets
        // a title only for busy states, so other states keep the last title shown.
        var itemInfo = this.ItemInfo;
        AppServices.GetLogger().Log(
            $"Updating fields: {itemInfo}, {itemInfo.Status}",
            LogLevel.Important);

        var isCorrupted = itemInfo.Status == InstallState.Corrupt;
        var isInstalled = itemInfo.Status == InstallState.Installed || isCorrupted;

        // Syncs the preference straight from the item, bypassing the setter so that no DLC dialog
        // appears and nothing is written back to the item.
        if (this.isPreferExperimentalVersions != itemInfo.PrefersExperimental())
        {
            this.isPreferExperimentalVersions = itemInfo.PrefersExperimental();
            this.RaisePropertyChanged(nameof(this.IsPreferExperimentalVersions));
        }

        switch (itemInfo.Status)
        {
            case InstallState.Downloading:
                this.ProgressTitle = LocalizedStrings.LocalizedText02();
                break;

            case InstallState.DownloadingPaused:
                this.ProgressTitle = LocalizedStrings.LocalizedText03();
                break;

            case InstallState.Installing:
                this.ProgressTitle = LocalizedStrings.LocalizedText04();
                break;

            case InstallState.Updating:
                this.ProgressTitle = LocalizedStrings.LocalizedText08();
                break;

            case InstallState.Patching:
                this.ProgressTitle = LocalizedStrings.LocalizedText05();
                break;

            case InstallState.Checking:
                this.ProgressTitle = LocalizedStrings.LocalizedText01();
                break;

            case InstallState.Repair:
                this.ProgressTitle = LocalizedStrings.LocalizedText06();
                break;
        }

        // Busy states show exactly one progress panel and hide the others.
        // VisibilityPanelDetailsApplication and the cross, tick and update marks are set only in
        // the default branch, so they keep their last values while the item is busy.
        switch (itemInfo.Status)
        {
            case InstallState.Installing:
            case InstallState.Checking:
            case InstallState.Repair:
            case InstallState.Updating:
            case InstallState.Patching:
                this.Progress = itemInfo.Progress;
                this.VisibilityPanelProgress = Visibility.Visible;
                this.VisibilityPanelCorrupt =
                    this.VisibilityPanelInstall =
                        this.VisibilityPanelDetails =
                            this.VisibilityPanelPurchase =
                                this.VisibilityPanelDownloadProgress = Visibility.Collapsed;
                break;

            case InstallState.Downloading:
            case InstallState.DownloadingPaused:
                this.Progress = itemInfo.Progress;
                this.VisibilityPanelDownloadProgress = Visibility.Visible;
                this.VisibilityPanelCorrupt =
                    this.VisibilityPanelInstall =
                        this.VisibilityPanelDetails =
                            this.VisibilityPanelPurchase =
                                this.VisibilityPanelProgress = Visibility.Collapsed;
                break;

            // Example: a hidden, corrupt item gives isCorrupted and isInstalled true, so Purchase,
            // Details and Install collapse, Corrupt and the cross show, and tick and update
            // collapse. A non-hidden item that is not installed shows Purchase and none of the
            // other panels.
            default:
                this.VisibilityPanelDownloadProgress =
                    this.VisibilityPanelProgress =
                        Visibility.Collapsed;

                this.VisibilityPanelPurchase = BoolToVisibility(!itemInfo.IsHidden());

                this.VisibilityPanelDetails = BoolToVisibility(itemInfo.IsHidden()
                                                               && isInstalled
                                                               && !isCorrupted);

                // Collapsed for DLC items; none of the other panel rules look at the item type.
                this.VisibilityPanelDetailsApplication = BoolToVisibility(
                    !(this.itemInfo is ChildEntry));

                this.VisibilityPanelInstall =
                    BoolToVisibility(itemInfo.IsHidden() && !isInstalled);

                this.VisibilityPanelCorrupt = BoolToVisibility(isCorrupted);

                this.VisibilityStatusMarkCross = BoolToVisibility(isCorrupted);
                this.VisibilityStatusMarkTick =
                    BoolToVisibility(!isCorrupted && itemInfo.IsUpToDate());
                this.VisibilityStatusMarkUpdate =
                    BoolToVisibility(!isCorrupted && !itemInfo.IsUpToDate());
                break;
        }

        // Set in every state, including busy ones, so the status mark and the uninstall option
        // follow installation throughout; a corrupt item counts as installed here.
        this.VisibilityStatusMark = BoolToVisibility(isInstalled);
        this.VisibilityCanUninstall = BoolToVisibility(isInstalled);
    }
}
