/*
 * A window bound to a DownloadsWindowViewModel, kept as one static instance. ShowOrActivate
 * creates it through the dialog service or brings the existing one forward, and CloseIfOpen closes
 * it. OnClosing clears the static reference, so the next ShowOrActivate builds a fresh window and
 * view model. The view model can ask the window to close through a callback, and on load the OK
 * button takes focus.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace App.Views
{
    public sealed partial class DialogWindow : BaseWindow
    {
        /////////////////////////////////////////////////
        // Static API
        private static DialogWindow instance;

        private DownloadsWindowViewModel viewModel;

        public DialogWindow(DownloadsWindowViewModel viewModel)
        {
            this.InitializeComponent();
            // This must come before AddCloseRequested, which reads the field that SetViewModel
            // assigns.
            this.SetViewModel(viewModel);

            this.GetViewModel().AddCloseRequested(this.OnCloseRequested);

            // add a window drag handler (drag the window by clicking and holding the mouse button on it's near-empty surface)
            this.MouseDown += this.OnWindowMouseDown;
            WindowExtensions.CenterOnMainWindow(this);
            this.Loaded += this.OnLoaded;
        }

        public DownloadsWindowViewModel GetViewModel()
        {
            return this.viewModel;
        }

        public void SetViewModel(DownloadsWindowViewModel viewModel)
        {
            // Passing the same reference again leaves DataContext untouched.
            if (this.viewModel == viewModel)
            {
                return;
            }

            this.viewModel = viewModel;
            this.DataContext = this.viewModel;
        }

        public static void CloseIfOpen()
        {
            instance?.Close();
        }

        public static void ShowOrActivate()
        {
            if (instance == null)
            {
                instance = new DialogWindow(new DownloadsWindowViewModel());
                // The static field is set before the dialog service shows the window, so calls
                // made while it is open activate it instead of creating a second one.
                AppServices.GetDialogs().ShowDialog(instance);
            }
            else
            {
                instance.Activate();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Only the tracked instance clears the field. A window built directly through the
            // constructor never replaces or clears it.
            if (instance == this)
            {
                instance = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.OkButton.Focus();
        }

        // Event Handlers

        private void OnCloseRequested(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OnWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove is only valid while the left button is down, hence the button check.
                this.DragMove();
            }
        }
    }
}
