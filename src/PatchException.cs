using System;

/// <summary>
/// Raised when a delta patch is malformed or does not match the data it is applied to.
/// </summary>
public sealed class PatchException : Exception
{
    public PatchException(string message)
        : base(message)
    {
    }
}
