/*
 * Exposes a loading flag and a matching WPF Visibility for data binding, along with a collection
 * of item detail view models. Setting IsLoadingVisible stores the flag and maps it to Visible or
 * Collapsed. Only LoadingVisibility raises PropertyChanged, and only when its value actually
 * changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

public sealed class LoadingViewModel : DependencyObject, INotifyPropertyChanged
{
    private bool isLoadingVisible;

    private Visibility loadingVisibility = Visibility.Collapsed;

    private readonly ObservableCollection<ItemDetailsViewModel> itemsInfos = new ObservableCollection<ItemDetailsViewModel>();

    public bool IsLoadingVisible
    {
        get
        {
            return isLoadingVisible;
        }

        set
        {
            isLoadingVisible = value;
            LoadingVisibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public ObservableCollection<ItemDetailsViewModel> ItemsInfosObservableCollection
    {
        get
        {
            return itemsInfos;
        }
    }

    public Visibility LoadingVisibility
    {
        get
        {
            return loadingVisibility;
        }

        private set
        {
            // Returning early on an equal value stops repeated sets of IsLoadingVisible with the
            // same value from raising PropertyChanged.
            if (value == loadingVisibility)
            {
                return;
            }

            loadingVisibility = value;
            OnPropertyChanged("LoadingVisibility");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        // The delegate is copied to a local first, so a handler removed on another thread between
        // the check and the call cannot cause a NullReferenceException.
        var handler = this.PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(propertyName));
    }
}
