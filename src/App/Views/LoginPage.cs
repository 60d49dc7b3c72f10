namespace App.Views {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    public sealed class LoginPage : ResizableUserControl, System.Windows.Markup.IComponentConnector {
        private LogonViewModel viewModel;

        public LoginPage() {
            InitializeComponent();
            viewModel = new LogonViewModel();
            DataContext = viewModel;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            var resourceLocator = new Uri("/Views/LoginWindow.xaml", UriKind.Relative);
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
                RootGrid = (Grid)target;
                return;

            case 2:
                LeftPanel = (StackPanel)target;
                return;

            case 3:
                RightPanel = (StackPanel)target;
                return;

            case 4:
                Footer = (BindablePasswordBox)target;
                return;

            default:
                contentLoaded = true;
                return;
            }
        }

        internal Grid RootGrid;

        internal StackPanel LeftPanel;

        internal StackPanel RightPanel;

        internal BindablePasswordBox Footer;

        private bool contentLoaded;
    }
}
