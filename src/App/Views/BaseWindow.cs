namespace App.Views {
    using System.Windows;

    /// <summary>
    /// Base of the launcher's windows. They draw no system frame and move themselves with DragMove
    /// on a left mouse press.
    /// </summary>
    public class BaseWindow : Window {
        public BaseWindow() {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
