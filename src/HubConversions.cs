/*
 * Converts stored records between a nine-element XML fragment and StoredItem objects. ToXml writes
 * nine child elements from a FileRecord's properties and returns only the inner XML, with no
 * wrapping element. FromXml wraps the given fragment in resource-supplied text, parses it and
 * reads the same nine element names back, converting a timestamp, a tick count and an unsigned
 * number along the way. StoredItem's constructor passes the instance and all nine arguments to
 * CipherEngine.Execute instead of assigning its fields itself.
 */
using System;
using System.IO;
using System.Xml.Linq;

/// <summary>
/// None of these nine public fields is assigned in this class's own code.
/// </summary>
internal sealed class StoredItem
{
    public DateTime updated;

    public string key;

    public string title;

    public TimeSpan duration;

    public string source;

    public string mode;

    public string path;

    public uint revision;

    public string description;

    public StoredItem(string projectId,
                      DateTime downloadLastTimestampUtc,
                      TimeSpan lastOperationDuration,
                      string downloadUrl,
                      uint progressDuration,
                      string lastOperationKey,
                      string lastOperationParams,
                      string releaseTag,
                      string etag)
    {
        this.BindFields(projectId,
                        downloadLastTimestampUtc,
                        lastOperationDuration,
                        downloadUrl,
                        progressDuration,
                        lastOperationKey,
                        lastOperationParams,
                        releaseTag,
                        etag);
    }

    private void BindFields(string projectId,
                            DateTime downloadLastTimestampUtc,
                            TimeSpan lastOperationDuration,
                            string downloadUrl,
                            uint progressDuration,
                            string lastOperationKey,
                            string lastOperationParams,
                            string releaseTag,
                            string etag)
    {
        // Slot 0 holds the instance and slots 1 to 9 follow the constructor's parameter order, so
        // reordering these assignments changes what the receiver finds at each index.
        object[] param = new object[10];

        param[0] = this;
        param[1] = projectId;
        param[2] = downloadLastTimestampUtc;
        param[3] = lastOperationDuration;
        param[4] = downloadUrl;
        param[5] = progressDuration;
        param[6] = lastOperationKey;
        param[7] = lastOperationParams;
        param[8] = releaseTag;
        param[9] = etag;

        // The engine and the stream are fetched from SessionProvider on every construction;
        // nothing is cached here.
        CipherEngine invoker = SessionProvider.GetConnection();
        Stream strm = SessionProvider.GetStream();
        string authKey = "]Y2%oVRa9:";
        object[] ars = param;
        invoker.Execute(strm, authKey, ars);
    }
}

internal sealed class ItemXmlSerializer
{
    /// <summary>
    /// Expects a run of child elements such as ToXml returns, and wraps it in a resource prefix and
    /// suffix so that XElement.Parse sees a single root. Every element must be present, since a
    /// missing one makes .Value throw, and all parse and format errors propagate to the caller.
    /// </summary>
    public static StoredItem FromXml(string xmlTestingString)
    {
        string projectId;
        DateTime lastDownloadTimestampUtc;
        TimeSpan lastOperationDuration;

        XElement el = XElement.Parse(ResourceStrings.Get(-2135199174)
                                     + xmlTestingString
                                     + ResourceStrings.Get(-2135199179));
        projectId = el.Element(ResourceStrings.Get(-2135198777)).Value;
        // A null provider means the current culture, and ToXml formats with the same format string
        // and a null provider as well.
        lastDownloadTimestampUtc =
            DateTime.ParseExact(el.Element(ResourceStrings.Get(-2135198763)).Value,
                                ResourceStrings.Get(-2135198726),
                                null);
        // The duration is stored as ticks: 90 seconds is written as 900000000 and read back
        // through TimeSpan.FromTicks.
        lastOperationDuration =
            TimeSpan.FromTicks(
                long.Parse(el.Element(ResourceStrings.Get(-2135198827)).Value));
        string downloadUrl = el.Element(ResourceStrings.Get(-2135198810)).Value;
        // UInt32.Parse throws on negative text or on values above 4294967295.
        UInt32 progressDuration = UInt32.Parse(el.Element(ResourceStrings.Get(-2135198800)).Value);
        string lastOperationKey = el.Element(ResourceStrings.Get(-2135198909)).Value;
        string lastOperationParams = el.Element(ResourceStrings.Get(-2135198884)).Value;
        string releaseTag = el.Element(ResourceStrings.Get(-2135198880)).Value;
        string etag = el.Element(ResourceStrings.Get(-2135198857)).Value;

        return new StoredItem(projectId,
                              lastDownloadTimestampUtc,
                              lastOperationDuration,
                              downloadUrl,
                              progressDuration,
                              lastOperationKey,
                              lastOperationParams,
                              releaseTag,
                              etag);
    }

    /// <summary>
    /// Builds a wrapper element, adds the nine children and then reads only its inner XML, so the
    /// returned string has no root, which is the form FromXml expects. Assigning Value stores plain
    /// text, and markup characters in record values are escaped on output.
    /// </summary>
    public static string ToXml(FileRecord record)
    {
        XElement el = new XElement(ResourceStrings.Get(-2135198969));

        // Each element name is shared with FromXml, so the properties pair up with its values:
        // Hash with projectId, CreatedAt with the timestamp, Duration with the duration, Folder
        // with downloadUrl, Size with progressDuration, Url with lastOperationKey, Name with
        // lastOperationParams, Label with releaseTag and Signature with etag.
        el.Add(new XElement(ResourceStrings.Get(-2135198777)) { Value = record.Hash });

        el.Add(new XElement(ResourceStrings.Get(-2135198763))
            {
                Value = record.CreatedAt.ToString(ResourceStrings.Get(-2135198726),
                                                  null)
            });

        el.Add(new XElement(ResourceStrings.Get(-2135198827))
            { Value = record.Duration.Ticks.ToString() });

        el.Add(new XElement(ResourceStrings.Get(-2135198810)) { Value = record.Folder });
        // FromXml reads this back with UInt32.Parse, so a Size outside the uint range would make
        // that parse throw.
        el.Add(new XElement(ResourceStrings.Get(-2135198800))
            { Value = record.Size.ToString() });
        el.Add(new XElement(ResourceStrings.Get(-2135198909)) { Value = record.Url });
        el.Add(new XElement(ResourceStrings.Get(-2135198884))
            { Value = record.Name });
        el.Add(new XElement(ResourceStrings.Get(-2135198880)) { Value = record.Label });
        el.Add(new XElement(ResourceStrings.Get(-2135198857)) { Value = record.Signature });

        // MoveToContent places the reader on the wrapper element so that ReadInnerXml returns its
        // children without the wrapper tag.
        var xmlReader = el.CreateReader();
        xmlReader.MoveToContent();

        string testingXml = xmlReader.ReadInnerXml();
        return testingXml;
    }
}
