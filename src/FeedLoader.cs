/*
 * Fetches a feed over HTTP asynchronously and turns its XML into FeedItem values. DownloadFeed
 * puts the URL and both callbacks in a per-request FeedDownloadState, subscribes that object to
 * the WebClient completion event and starts the download. On completion the state unsubscribes
 * itself. Transport errors, cancellation and XML parse failures go to the error callback, and
 * otherwise the built list goes to the success callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Xml.Linq;

public static class FeedLoader
{
    /// <summary>
    /// Throws ArgumentNullException when responseHandler is null, while requestErrorHandler may be
    /// null, in which case errors are only logged. The method returns before the download finishes,
    /// and a malformed URL throws from the Uri constructor.
    /// </summary>
    public static void DownloadFeed(string requestUrl,
                                    Action<List<FeedItem>> responseHandler,
                                    Action requestErrorHandler)
    {
        FeedDownloadState context = new FeedDownloadState();
        context.url = requestUrl;
        context.onError = requestErrorHandler;
        context.onSuccess = responseHandler;

        if (context.onSuccess == null)
        {
            throw new ArgumentNullException(ResourceStrings.Get(-2135209996));
        }

        context.webClient = new WebClient();
        // Subscribing before the download starts means the completion event cannot be missed.
        context.webClient.DownloadStringCompleted += context.OnDownloadCompleted;
        AppServices.GetLogger().Log(ResourceStrings.Get(-2135210111) + context.url, LogLevel.Info);
        context.webClient.DownloadStringAsync(new Uri(context.url));
    }

    /// <summary>
    /// Walks the item elements under one child of the root and builds a FeedItem for each. The
    /// outer catch swallows any failure, so a missing required element ends the loop and returns
    /// only the items built so far, possibly none, without reaching the error callback.
    /// </summary>
    private static List<FeedItem> BuildFeedItems(XDocument document)
    {
        List<FeedItem> items = new List<FeedItem>();

        try
        {
            foreach (XElement e in document.Root.Element(ResourceStrings.Get(-2135210067))
                                     .Elements(ResourceStrings.Get(-2135210049)))
            {
                string id = e.Element(ResourceStrings.Get(-2135209484)).Value;
                string name = System.Net.WebUtility.HtmlDecode(
                    XElementExtensions.ToStringOrDefault(e.Element(ResourceStrings.Get(-2135209655)),
                                                         string.Empty)
                                      .Trim());
                string summary = XElementExtensions.ToStringOrDefault(
                    e.Element(ResourceStrings.Get(-2135210060)),
                    string.Empty);
                // Element(...).Value throws when the element is absent, unlike the
                // ToStringOrDefault lookups for title and summary, which fall back to an empty
                // string.
                string lastTimestamp = e.Element(ResourceStrings.Get(-2135210175)).Value;
                DateTime timestamp;
                // An exact-format parse is tried first, and if it fails DateTime.Parse with the
                // invariant culture accepts other layouts. If that also throws, the outer catch
                // ends the whole list.
                try
                {
                    timestamp =
                        DateTime.ParseExact(lastTimestamp,
                                            ResourceStrings.Get(-2135210157),
                                            System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // let's use loose parsing
                    timestamp = DateTime.Parse(lastTimestamp, System.Globalization.CultureInfo.InvariantCulture);
                }

                items.Add(new FeedItem(id, name, summary, timestamp));
            }
        }
        catch
        {
        }

        return items;
    }

    private sealed class FeedDownloadState
    {
        public WebClient webClient;
        public string url;
        public Action onError;
        public Action<List<FeedItem>> onSuccess;

        /// <summary>
        /// Unsubscribing first drops the event's reference to this state. Error is checked before
        /// Cancelled, and e.Result is read only after both checks, because reading it throws when
        /// either one is set.
        /// </summary>
        internal void OnDownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            List<FeedItem> items;

            this.webClient.DownloadStringCompleted -= this.OnDownloadCompleted;

            if (e.Error != null)
            {
                AppServices.GetLogger().LogException(e.Error, ResourceStrings.Get(-2135210309) + this.url);
                this.onError?.Invoke();
                return;
            }

            if (e.Cancelled)
            {
                AppServices.GetLogger().Log(ResourceStrings.Get(-2135210414) + this.url, LogLevel.Important);
                this.onError?.Invoke();
                return;
            }

            // BuildFeedItems catches its own exceptions, so a failure here comes from
            // XDocument.Parse. Invalid XML goes to onError, while valid XML with an unexpected
            // structure still reaches onSuccess as an empty or short list.
            try
            {
                items = BuildFeedItems(XDocument.Parse(e.Result));
            }
            catch (Exception ex)
            {
                AppServices.GetLogger().LogException(ex, ResourceStrings.Get(-2135210483) + this.url);
                this.onError?.Invoke();
                return;
            }

            AppServices.GetLogger().Log(string.Format(ResourceStrings.Get(-2135210034), this.url, items.Count),
                                        LogLevel.Info);

            // Needs no null check, because DownloadFeed rejects a null success handler.
            this.onSuccess(items);
        }
    }

    /// <summary>
    /// An immutable value for one parsed entry whose fields are set only by the constructor.
    /// </summary>
    public struct FeedItem
    {
        public readonly DateTime published;
        public readonly string title;
        public readonly string id;
        public readonly string summary;

        public FeedItem(string id, string title, string summary, DateTime published)
        {
            this.id = id;
            this.title = title;
            this.summary = summary;
            this.published = published;
        }
    }
}
