/*
 * Gives the confirm button keyboard focus once the window has loaded.
 */
namespace App.Views {
    using System.Windows;

    public sealed partial class MessageWindow {
        private void OnWindowLoaded(object sender, RoutedEventArgs e) {
            ConfirmButton.Focus();
        }
    }
}
