/*
 * Positions windows relative to the main window and keeps them inside the virtual screen.
 */
using System.Windows;

public static class WindowExtensions
{
    public static void KeepWindowOnScreen(this Window window)
    {
        // Only the left and top edges are clamped, so a window that hangs off the right or bottom
        // stays where it is.
        if (window.Left < SystemParameters.VirtualScreenLeft)
        {
            window.Left = SystemParameters.VirtualScreenLeft;
        }

        if (window.Top < SystemParameters.VirtualScreenTop)
        {
            window.Top = SystemParameters.VirtualScreenTop;
        }
    }

    public static void CenterOnMainWindow(Window window)
    {
        var mainWindow = Application.Current.MainWindow;
        var width = window.Width;
        var height = window.Height;
        // An auto-sized window reports NaN here, so MinWidth is used instead. If that is 0, the
        // window's corner lands on the main window's center.
        if (double.IsNaN(width))
        {
            width = window.MinWidth;
        }

        if (double.IsNaN(height))
        {
            height = window.MinHeight;
        }

        // Example: a main window at Left 100 with Width 800 and a window of Width 400 give Left
        // 100 + 400 - 200 = 300.
        window.Left = mainWindow.Left + mainWindow.Width / 2.0 - width / 2.0;
        window.Top = mainWindow.Top + mainWindow.Height / 2.0 - height / 2.0;
        window.KeepWindowOnScreen();
    }
}
