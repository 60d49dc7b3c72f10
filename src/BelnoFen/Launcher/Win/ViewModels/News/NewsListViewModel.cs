/*
 * WPF view model that exposes a news collection as a dependency property defaulting to null, so
 * bindings are notified when the collection is replaced; changes to items inside it are reported
 * by ObservableCollection itself.
 */
namespace BelnoFen.Launcher.Win.ViewModels.News
{
   using System.Collections.ObjectModel;
   using System.Windows;

   public class NewsListViewModel : DependencyObject
   {
      public static readonly DependencyProperty NewsListProperty = DependencyProperty.Register(
         "NewsList",
         typeof(ObservableCollection<NewsItem>),
         typeof(NewsListViewModel),
         new PropertyMetadata(null));

      public ObservableCollection<NewsItem> NewsList
      {
         get => (ObservableCollection<NewsItem>)this.GetValue(NewsListProperty);
         set => this.SetValue(NewsListProperty, value);
      }
   }
}
