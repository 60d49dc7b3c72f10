/*
 * An abstract base for pages shown inside the main window. Each page declares the window size it
 * wants, 640 by 480 unless set. When the page loads, the main window is resized around its old
 * center and then kept on screen.
 */
namespace App.Views {
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public abstract class ResizableUserControl : UserControl {
        public static readonly DependencyProperty WindowHeightProperty = DependencyProperty.Register("WindowHeight", typeof(int), typeof(ResizableUserControl), new PropertyMetadata(480));

        public static readonly DependencyProperty WindowWidthProperty = DependencyProperty.Register("WindowWidth", typeof(int), typeof(ResizableUserControl), new PropertyMetadata(640));

        protected ResizableUserControl() {
            // In the designer the main window is never resized.
            if (DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }
            Loaded += (sender, e) => { 
                // Assumes the application's main window is a MainWindow2; any other window makes
                // this cast throw.
                var window = (MainWindow2)Application.Current.MainWindow;
                double oldWidth = window.Width;
                double oldHeight = window.Height;
                window.Width = WindowWidth;
                window.Height = WindowHeight;
                // Keeps the center in place: going from width 800 to 640 shifts Left by 400 − 320
                // = 80.
                window.Left += oldWidth / 2 - WindowWidth / 2f;
                window.Top += oldHeight / 2 - WindowHeight / 2f;
                WindowExtensions.KeepWindowOnScreen(window);
            };
        }

        public int WindowHeight {
            get {
                return (int)GetValue(WindowHeightProperty);
            }

            set {
                SetValue(WindowHeightProperty, value);
            }
        }

        public int WindowWidth {
            get {
                return (int)GetValue(WindowWidthProperty);
            }

            set {
                SetValue(WindowWidthProperty, value);
            }
        }
    }
}
