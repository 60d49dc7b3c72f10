/*
 * Picks the first screen once the control is loaded. It shows the dashboard when the launcher
 * setting has a value, and the login page otherwise.
 */
namespace App.Views
{
	using System.Windows;

	public sealed partial class StartView : ResizableUserControl
	{
		public StartView()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		/// <summary>
		/// The work is started through the background dispatcher, so the Loaded handler returns
		/// without waiting for the view choice.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			AppServices.GetDispatcher().RunInBackground(LoadData);
		}

		private static void LoadData()
		{
			// The whole body is sent back to the UI thread, because SetContent replaces window
			// content and builds new controls.
			AppServices.GetDispatcher().InvokeOnUiThread(
				() =>
				{
					if (LauncherSettingsService.Instance.GetValue().HasValue)
					{
						MainWindow2.GetInstance().SetContent(new DashboardView());
						return;
					}

					MainWindow2.GetInstance().SetContent(new LoginPage());
				});
		}
	}
}
