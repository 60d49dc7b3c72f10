/// <summary>
/// The news item.
/// </summary>
public sealed class NewsItem
{
    /// <summary>
    /// The date.
    /// </summary>
    private readonly string date;

    /// <summary>
    /// The text.
    /// </summary>
    private readonly string text;

    /// <summary>
    /// The title.
    /// </summary>
    private readonly string title;

    /// <summary>
    /// The url.
    /// </summary>
    private readonly string url;

    /// <summary>
    /// Initializes a new instance of the <see cref="NewsItem"/> class.
    /// </summary>
    /// <param name="title">
    /// The title.
    /// </param>
    /// <param name="text">
    /// The text.
    /// </param>
    /// <param name="url">
    /// The url.
    /// </param>
    /// <param name="date">
    /// The date.
    /// </param>
    public NewsItem(string title, string text, string url, string date)
    {
        this.title = title;
        this.text = text;
        this.url = url;
        this.date = date;
    }

    /// <summary>
    /// Gets the date.
    /// </summary>
    public string Date
    {
        get
        {
            return this.date;
        }
    }

    /// <summary>
    /// Gets the text.
    /// </summary>
    public string Text
    {
        get
        {
            return this.text;
        }
    }

    /// <summary>
    /// Gets the title.
    /// </summary>
    public string Title
    {
        get
        {
            return this.title;
        }
    }

    /// <summary>
    /// Gets the url.
    /// </summary>
    public string Url
    {
        get
        {
            return this.url;
        }
    }
}
