/*
 * Lists installed games as ItemDetailsViewModel rows and refreshes item data from a
 * MasterServerClient. On load it removes staging directories, attaches DLCs, runs the command-line
 * install, subscribes to game-collection changes, rebuilds the list and starts a background fetch.
 * Fetched items are synced into ItemCatalog on the UI thread. During that sync
 * isUpdatingInProgress suppresses rebuilds per change, and one rebuild follows in the finally
 * block. The most recently constructed view is reachable through GetCurrent.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelnoFen.Launcher.Core.MasterServer.DTO;

namespace App.Views
{
    public sealed partial class ItemsView : UserControl
    {
        /// <summary>
        /// Created in the constructor and used as DataContext. It holds the loading flag and the
        /// row collection that SetGameFolderFilters rebuilds.
        /// </summary>
        private readonly LoadingViewModel viewModel;

        /// <summary>
        /// Obtained lazily from AccountAccess.GetRequired on the first fetch, then reused for every
        /// later fetch.
        /// </summary>
        private MasterServerClient itemsHost;

        /// <summary>
        /// True only while ApplyUpdatesInternal is syncing. OnGamesChanged reads it to skip
        /// rebuilds triggered by that sync.
        /// </summary>
        private bool isUpdatingInProgress;

        private static ItemsView instance;

        public ItemsView()
        {
            this.InitializeComponent();
            // Registered before the design-mode check, so designer instances also replace the
            // static reference.
            SetInstance(this);

            this.viewModel = new LoadingViewModel();
            this.DataContext = this.viewModel;

            // don't execute any functions when we're editing XAML in design mode
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            this.Loaded += this.OnLoaded;
            // Loaded subscribes again each time, so an unload and reload leaves exactly one
            // subscription.
            this.Unloaded += (s, e) =>
            {
                LauncherSettingsService.Instance.GetGames().CollectionChanged -= this.OnGamesChanged;
            };
        }

        public static ItemsView GetCurrent()
        {
            return instance;
        }

        private static void SetInstance(ItemsView instance)
        {
            ItemsView.instance = instance;
        }

        public void InstallFromCommandLine()
        {
            AppServices.GetDispatcher().InvokeOnUiThread(PluginInstaller.InstallFromCommandLine);
        }

        public void ScheduleLoadItems()
        {
            // The fetch starts off the UI thread. The retry button of the error dialog in
            // ApplyUpdatesInternal calls this as well.
            AppServices.GetDispatcher().RunInBackground(this.BeginUpdateInternal);
        }

        private void OnGamesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.isUpdatingInProgress)
            {
                return;
            }

            this.ScheduleFilterUpdate();
        }

        private void ApplyUpdatesInternal(ItemDTO[] items)
        {
            try
            {
                AppServices.GetLogger().Log($"Updating  {items.Length} items:", LogLevel.Info);
                this.isUpdatingInProgress = true;

                foreach (var item in items)
                {
                    // Every item is synced and DLCs are attached once before any info file is
                    // written, so each file is written from the catalog entry after both steps.
                    ItemCatalog.SyncItem(item);
                }

                ItemCatalog.AttachDlcsToGames();
                foreach (var item in items)
                {
                    ItemCatalog.WriteItemInfoFile(ItemCatalog.FindItem(item));
                }
            }
            catch (Exception ex)
            {
                AppServices.GetLogger().LogException(ex, "Update error");
                // A failure anywhere in the sync offers a retry that reschedules the whole fetch;
                // the other button does nothing.
                AppServices.GetDialogs().ShowDialog(
                    LocalizedStrings.LocalizedText26(),
                    LocalizedStrings.LocalizedText21() + Environment.NewLine
                    + LocalizedStrings.LocalizedText20(),
                    this.ScheduleLoadItems,
                    () => { },
                    LocalizedStrings.LocalizedText25(),
                    LocalizedStrings.LocalizedText23());
            }
            finally
            {
                // This runs on success and failure alike, clearing the flag and queuing one
                // rebuild of the rows.
                this.isUpdatingInProgress = false;
                this.ScheduleFilterUpdate();
            }
        }

        private void BeginUpdateInternal()
        {
            if (this.itemsHost == null)
            {
                this.itemsHost = AccountAccess.GetRequired();
            }

            this.viewModel.IsLoadingVisible = true;
            this.itemsHost.GetItems(this.GetApplicationListCompletedOperationDispatchedTask);
        }

        private void GetApplicationListCompletedOperationDispatchedTask(ApiResponse<ItemDTO[]> response)
        {
            // The flag is cleared whether or not the response has a value. A response without a
            // value is dropped without a dialog.
            this.viewModel.IsLoadingVisible = false;

            if (response.HasValue)
            {
                // Dispatcher.Invoke runs the sync on the UI thread and blocks the callback's
                // thread until the sync finishes.
                this.Dispatcher.Invoke(() => this.ApplyUpdatesInternal(response.Value));
            }
        }

        private void InstallationFolderCleanup()
        {
            var folder = PathHelpers.GetDataRootDirectory();

            // With no data root, the DLC attachment and command-line install below are skipped as
            // well.
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (var directory in Directory.GetDirectories(folder))
            {
                ItemCatalog.DeleteStagingDirectories(directory);
            }

            ItemCatalog.AttachDlcsToGames();
            this.InstallFromCommandLine();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Cleanup runs before the subscription below, so collection changes it makes do not
            // reach OnGamesChanged.
            this.InstallationFolderCleanup();
            LauncherSettingsService.Instance.GetGames().CollectionChanged += this.OnGamesChanged;
            this.ScheduleFilterUpdate();
            this.ScheduleLoadItems();
        }

        private void ScheduleFilterUpdate()
        {
            // Queued on the UI thread. Each call does a full rebuild, so several collection
            // changes mean several rebuilds.
            AppServices.GetDispatcher().InvokeOnUiThread(this.SetGameFolderFilters);
        }

        private void SetGameFolderFilters()
        {
            var itemInfosFiltered = this.viewModel.ItemsInfosObservableCollection;
            var games = LauncherSettingsService.Instance.GetGames();
            AppServices.GetLogger().Log("SetGameFolderFilters:  " + games.Count, LogLevel.Debug);
            // The old rows are disposed before the collection is cleared, because every row is
            // recreated from the current games list.
            foreach (var itemViewModel in itemInfosFiltered)
            {
                itemViewModel.Dispose();
            }

            itemInfosFiltered.Clear();
            // Rows are ordered by install tag. OrderBy is stable, so games with equal tags keep
            // their collection order.
            foreach (var itemInfo in games.OrderBy(game => game.GetInstallTag()))
            {
                itemInfosFiltered.Add(new ItemDetailsViewModel(itemInfo));
            }
        }
    }
}
