/// <summary>
/// Holds the metadata of one mod: its id, game tag, title, version, source kind, update date,
/// author, description, size in bytes and file path. Every value is set once by the constructor and
/// exposed read-only, some as properties and some as getter methods. IsEnabled is the only mutable
/// member. It starts from the enabled-by-default flag and can then be changed freely, while
/// GetEnabledByDefault keeps reporting the original value. The class does no validation, so null
/// strings or a negative size are stored exactly as given.
/// </summary>
public sealed class ModInfo
{
    private readonly string author;

    private readonly string dateUpdated;

    private readonly string description;

    private readonly string gameTag;

    private readonly string id;

    private readonly bool enabledByDefault;

    private readonly string filePath;

    private readonly ModKind source;

    private readonly long size;

    private readonly string title;

    private readonly string version;

    public ModInfo(
        string id,
        string gameTag,
        string title,
        string version,
        ModKind source,
        string dateUpdated,
        string author,
        string description,
        long size,
        bool enabledByDefault,
        string filePath)
    {
        this.id = id;
        this.gameTag = gameTag;
        this.title = title;
        this.version = version;
        this.source = source;
        this.dateUpdated = dateUpdated;
        this.author = author;
        this.description = description;
        this.size = size;
        this.enabledByDefault = enabledByDefault;
        this.filePath = filePath;
        this.IsEnabled = this.GetEnabledByDefault();
    }

    public string Author => this.author;

    public string DateUpdated => this.dateUpdated;

    public string Description => this.description;

    public string GetGameTag()
    {
        return this.gameTag;
    }

    public string GetId()
    {
        return this.id;
    }

    public bool GetEnabledByDefault()
    {
        return this.enabledByDefault;
    }

    public bool IsEnabled { get; set; }

    public string GetFilePath()
    {
        return this.filePath;
    }

    public ModKind GetSource()
    {
        return this.source;
    }

    public long GetSize()
    {
        return this.size;
    }

    public string Title => this.title;

    public string Version => this.version;
}
