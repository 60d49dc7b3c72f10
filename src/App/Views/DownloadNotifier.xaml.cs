namespace App.Views
{
	using System.Windows.Controls;

	/// <summary>
	/// Shows the progress of one download, e.g. the launcher's own update, with its address.
	/// </summary>
	public sealed partial class DownloadNotifier : UserControl
	{
		public DownloadNotifier(string address, DownloadItem item)
		{
			InitializeComponent();
			AddressText.Text = address;
			DataContext = item;
		}
	}
}
