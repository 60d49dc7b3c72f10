namespace App.Views
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows;
	using BelnoFen.Launcher.Win.Properties;
	using BelnoFen.Launcher.Win.ViewModels.News;

	/// <summary>
	/// The page shown while a user is signed in: home bar, games list, news and settings.
	/// </summary>
	public sealed partial class DashboardView : ResizableUserControl
	{
		private readonly HomeViewModel homeViewModel = new HomeViewModel();

		private readonly NewsListViewModel newsListViewModel = new NewsListViewModel();

		public DashboardView()
		{
			InitializeComponent();
			DataContext = homeViewModel;
			NewsPanel.DataContext = newsListViewModel;
			SettingsPanel.DataContext = new SettingsViewModel();
			Loaded += OnLoaded;
			// The home view model listens to the settings service and the download queue until it is disposed.
			Unloaded += (sender, e) => homeViewModel.Dispose();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The feed is a static file on the download server. Started on the UI thread, the
			// WebClient reports back on it, where the NewsListViewModel (a DependencyObject) lives.
			var baseUrl = Settings.GetInstance().DownloadServerUrl;
			FeedLoader.DownloadFeed(baseUrl.TrimEnd('/') + "/news.xml", OnFeedLoaded, null);
		}

		private void OnFeedLoaded(List<FeedLoader.FeedItem> items)
		{
			// FeedLoader builds each item as (id, name, summary, published), so its summary field
			// holds the entry's name and its link field the entry's summary; the id is the entry's
			// address.
			newsListViewModel.NewsList = new ObservableCollection<NewsItem>(
				items.Select(item => new NewsItem(item.title, item.summary, item.id, item.published.ToShortDateString())));
		}
	}
}
