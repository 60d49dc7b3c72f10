namespace App.Views {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    public sealed partial class MessageWindow : BaseWindow, System.Windows.Markup.IComponentConnector {
        private DialogViewModel viewModel;

        public MessageWindow(DialogViewModel model) {
            InitializeComponent();
            SetViewModel(model);
            GetViewModel().AddClosedHandler(OnViewModelClosed);
            MouseDown += OnWindowMouseDown;
            WindowExtensions.CenterOnMainWindow(this);
            Topmost = true;
            ShowInTaskbar = false;
            Loaded += OnWindowLoaded;
        }

        public DialogViewModel GetViewModel() {
            return viewModel;
        }

        public void SetViewModel(DialogViewModel model) {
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
            var resourceLocator = new Uri("/Views/ErrorAlertWindow.xaml", UriKind.Relative);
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
            switch (connectionId) {
            case 1:
                ConfirmButton = (Button)target;
                return;

            case 2:
                CloseButton = (Button)target;
                return;

            default:
                contentLoaded = true;
                return;
            }
        }

        internal Button ConfirmButton;

        internal Button CloseButton;

        private bool contentLoaded;

        private void OnViewModelClosed(object sender, EventArgs e) {
            Close();
        }

        private void OnWindowMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton != MouseButton.Left) {
                return;
            }
            DragMove();
        }
    }
}
