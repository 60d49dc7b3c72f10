using System;

/// <summary>
/// Thrown when an operation cannot take an install; carries the install and the detail shown to
/// the user (the label of the operation that holds it).
/// </summary>
public class PackageException : Exception
{
    private readonly ProductInstall source;

    public PackageException(ProductInstall source, string detail)
        : base(detail)
    {
        this.source = source;
    }

    public ProductInstall GetSource()
    {
        return source;
    }

    public string GetDetail()
    {
        return Message;
    }
}
