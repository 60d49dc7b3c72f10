using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for PlaceholderView.xaml
    /// </summary>
    public sealed partial class PlaceholderView : UserControl
    {
        /// <summary>
        /// Only loads the layout from the XAML. There is no behaviour beyond it.
        /// </summary>
        public PlaceholderView()
        {
            this.InitializeComponent();
        }
    }
}
