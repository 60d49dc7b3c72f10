/*
 * Code-behind that only loads this user control's XAML-defined content in its constructor.
 */
namespace App.Views
{
	using System.Windows.Controls;

	public sealed partial class RootView : UserControl
	{
		public RootView()
		{
			InitializeComponent();
		}
	}
}
