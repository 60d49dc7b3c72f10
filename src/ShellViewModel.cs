using System.ComponentModel;
using System.Windows;

/// <summary>
/// View model of the main window. OverlayManager shows the overlay while a modal dialog is open.
/// </summary>
public sealed class ShellViewModel : DependencyObject, INotifyPropertyChanged
{
    private Visibility overlayVisibility = Visibility.Collapsed;

    public event PropertyChangedEventHandler PropertyChanged;

    public Visibility OverlayVisibility
    {
        get
        {
            return overlayVisibility;
        }

        set
        {
            if (value == overlayVisibility)
            {
                return;
            }

            overlayVisibility = value;
            OnPropertyChanged("OverlayVisibility");
        }
    }

    private void OnPropertyChanged(string propertyName)
    {
        var handler = this.PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(propertyName));
    }
}
