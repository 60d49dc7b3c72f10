namespace App.Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// A frameless window around one element, with a close mark; it is dragged by any near-empty
    /// part of its surface, like the other windows.
    /// </summary>
    public sealed class DraggableHostWindow : BaseWindow {
        public DraggableHostWindow(UIElement content) {
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            // OverlayManager sets the main window as Owner before it shows the window.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var closeButton = new Button { Content = "\u2715", HorizontalAlignment = HorizontalAlignment.Right };
            closeButton.Click += (sender, e) => Close();
            var panel = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Top);
            panel.Children.Add(closeButton);
            panel.Children.Add(content);
            Content = panel;
            MouseDown += OnWindowMouseDown;
        }

        private void OnWindowMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton != MouseButton.Left) {
                return;
            }
            DragMove();
        }
    }
}
