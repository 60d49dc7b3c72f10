/*
 * Serves feed documents from a LocalFileServer and loads them through FeedLoader.DownloadFeed. Its
 * success callback stores the item list and its error callback sets a flag. Load waits until
 * either outcome is seen, and then each test checks which one it got. The feed and entry element
 * names come from resource strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Xunit;

/// <summary>The news feed is read from a server on 127.0.0.1 into items; a bad one goes to the error handler.</summary>
public sealed class NewsTests : IDisposable
{
    private readonly LocalFileServer server = new LocalFileServer();

    /// <summary>
    /// Stays null unless the success callback runs; the error test checks that it is still null.
    /// </summary>
    private List<FeedLoader.FeedItem> items;

    private bool failed;

    public NewsTests()
    {
        TestEnvironment.Init();
    }

    public void Dispose()
    {
        this.server.Dispose();
    }

    [Fact]
    public void DownloadFeed_ReadsTheServedFeedIntoItems()
    {
        // The first title has spaces around it and an entity written as text. The expected "Patch
        // & notes" shows that the loader trims the title and decodes the entity.
        var feed = new XElement("feed",
            new XElement(ResourceStrings.Get(-2135210067),
                Entry("1", " Patch &amp; notes ", "Fixes", "2024-01-31T09:05:07"),
                Entry("2", "Second", "More", "2024-02-01T10:00:00")));

        // Add returns the served file's URL, which goes straight to Load.
        this.Load(this.server.Add("news.xml", Encoding.UTF8.GetBytes(feed.ToString())));

        Assert.False(this.failed);
        Assert.Equal(2, this.items.Count);
        Assert.Equal("1", this.items[0].id);
        Assert.Equal("Patch & notes", this.items[0].title);
        Assert.Equal("Fixes", this.items[0].summary);
        // The timestamp has no zone and is expected back as the same wall-clock DateTime.
        Assert.Equal(new DateTime(2024, 1, 31, 9, 5, 7), this.items[0].published);
        Assert.Equal("2", this.items[1].id);
    }

    [Theory]
    [InlineData("bad.xml")]
    [InlineData("missing.xml")]
    public void BadOrMissingFeed_CallsTheErrorHandler(string path)
    {
        // Only bad.xml is served, and its tags do not match, so it cannot parse. missing.xml is
        // never added. Both cases must reach the error handler.
        this.server.Add("bad.xml", Encoding.UTF8.GetBytes("<feed><unclosed></feed>"));

        this.Load(this.server.BaseUrl + path);

        Assert.True(this.failed);
        Assert.Null(this.items);
    }

    private static XElement Entry(string id, string name, string summary, string timestamp)
    {
        return new XElement(ResourceStrings.Get(-2135210049),
            new XElement(ResourceStrings.Get(-2135209484), id),
            new XElement(ResourceStrings.Get(-2135209655), name),
            new XElement(ResourceStrings.Get(-2135210060), summary),
            new XElement(ResourceStrings.Get(-2135210175), timestamp));
    }

    private void Load(string url)
    {
        FeedLoader.DownloadFeed(url, list => this.items = list, () => this.failed = true);
        // The callbacks may arrive later, so this polls for up to TestWait's default ten seconds.
        Assert.True(TestWait.Until(() => this.items != null || this.failed));
    }
}
