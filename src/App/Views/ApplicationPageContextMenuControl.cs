/*
 * Code-behind for a user control whose constructor only builds the content declared in its XAML.
 */
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ApplicationPageContextMenuControl.xaml
    /// </summary>
    public sealed partial class ApplicationPageContextMenuControl : UserControl
    {
        public ApplicationPageContextMenuControl()
        {
            this.InitializeComponent();
        }
    }
}
