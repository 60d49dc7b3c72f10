namespace App.Views {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    public sealed class StartupView : UserControl, System.Windows.Markup.IComponentConnector {
        public StartupView() {
            InitializeComponent();
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            var resourceLocator = new Uri("/Views/Controls/CButton.xaml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if (connectionId == 1) {
                Root = (StartupView)target;
                return;
            }
            contentLoaded = true;
        }

        internal StartupView Root;

        private bool contentLoaded;
    }
}
