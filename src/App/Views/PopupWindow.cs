namespace App.Views {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    public sealed class PopupWindow : BaseWindow, System.Windows.Markup.IComponentConnector {
        public static PopupWindow Current;

        private MainViewModel viewModel;

        public PopupWindow(MainViewModel model) {
            if (Current != null) {
                Current.Close();
            }
            Current = this;
            InitializeComponent();
            SetViewModel(model);
            GetViewModel().AddClosed(OnViewModelClosed);
            MouseDown += OnWindowMouseDown;
            WindowExtensions.CenterOnMainWindow(this);
            Loaded += OnWindowLoaded;
            Closed += (sender, e) =>
                {
                    if (Current == this) {
                        Current = null;
                    }
                };
        }

        public MainViewModel GetViewModel() {
            return viewModel;
        }

        public void SetViewModel(MainViewModel model) {
            if (viewModel == model) {
                return;
            }
            viewModel = model;
            DataContext = viewModel;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            var resourceLocator = new Uri("/Views/ConfirmWindow.xaml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler) {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                OkButton = (Button)target;
                return;

            case 2:
                CancelButton = (Button)target;
                return;

            case 3:
                FocusButton = (Button)target;
                return;

            default:
                contentLoaded = true;
                return;
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e) {
            FocusButton.Focus();
        }

        private void OnViewModelClosed(object sender, EventArgs e) {
            Close();
        }

        internal Button OkButton;

        internal Button CancelButton;

        internal Button FocusButton;

        private bool contentLoaded;

        private void OnWindowMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton != MouseButton.Left) {
                return;
            }
            DragMove();
        }
    }
}
