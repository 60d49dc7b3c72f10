namespace App.Views {
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    public sealed class MainWindow2 : BaseWindow, System.Windows.Markup.IComponentConnector {
        public readonly ShellViewModel ViewModel;

        private static MainWindow2 instance;

        public MainWindow2() {
            SetInstance(this);
            Topmost = false;
            ShowInTaskbar = true;
            InitializeComponent();
            ViewModel = new ShellViewModel();
            DataContext = ViewModel;
            if (LauncherSettingsService.Instance.GetValue().HasValue) {
                SetContent(new DashboardView());
            } else {
                SetContent(new LoginPage());
            }
            MouseDown += OnWindowMouseDown;
            LauncherSettingsService.Instance.AddSignInChanged(OnSignInChanged);
            AppServices.GetDispatcher().RunInBackground(FetchServerAddress);
        }

        public static MainWindow2 GetInstance() {
            return instance;
        }

        private static void SetInstance(MainWindow2 window) {
            instance = window;
        }

        public void SetContent(ResizableUserControl content) {
            Visibility = Visibility.Hidden;
            ContentHost.Children.Clear();
            ContentHost.Children.Add(content);
            content.Loaded += OnContentLoaded;
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            TaskManager.GetInstance().Dispose();
            Application.Current.Shutdown(0);
        }

        private void FetchServerAddress() {
            try {
                var request = HttpRequestFactory.CreateRequest("https://belnofen.com/media/Launcher/ServerAddress/address.txt");
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                using var response = request.GetResponse();
                var address = Encoding.UTF8.GetString(StreamHelpers.ReadAllBytes(response.GetResponseStream()));
                if (string.IsNullOrEmpty(address)) {
                    return;
                }
                if ("preview" != address) {
                    AppServices.GetDispatcher().InvokeOnUiThread(() => {
                        var job = SetupLauncher.StartDownload(address);
                        var notifier = new DownloadNotifier(address, new DownloadItem(job));
                        if (job.Status != DownloadState.Complete) {
                            AppServices.GetDialogs().ShowDialog(new DraggableHostWindow(notifier));
                        }
                    });
                }
            } catch (Exception e) {
                AppServices.GetLogger().LogException(e, "initialize master server");
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            var resourceLocator = new Uri("/Resources/MainWindow.xaml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler) {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if (connectionId == 1) {
                ContentHost = (Grid)target;
                return;
            }
            contentLoaded = true;
        }

        private void OnSignInChanged(object sender, EventArgs e) {
            if (LauncherSettingsService.Instance.GetValue().HasValue) {
                GetInstance().SetContent(new DashboardView());
                return;
            }
            GetInstance().SetContent(new LoginPage());
        }

        private void OnWindowMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton != MouseButton.Left) {
                return;
            }
            DragMove();
        }

        internal Grid ContentHost;

        private bool contentLoaded;

        private void OnContentLoaded(object sender, RoutedEventArgs e) {
            Visibility = Visibility.Visible;
        }
    }
}
