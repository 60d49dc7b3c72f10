using System;

/// <summary>
/// The stored sign-in record (master token), as ItemXmlSerializer.ToXml writes it.
/// </summary>
public struct FileRecord
{
    public string Hash;

    public DateTime CreatedAt;

    public TimeSpan Duration;

    public string Folder;

    public uint Size;

    public string Url;

    public string Name;

    public string Label;

    public string Signature;
}
