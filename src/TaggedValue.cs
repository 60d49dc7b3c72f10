#pragma warning disable

/// <summary>
/// An immutable triple: an instruction kind plus its size and mode. Each byte field can only hold 0 to 255.
/// </summary>
internal struct TaggedValue
{
    private readonly byte mode;

    private readonly byte size;

    private readonly EntryKind kind;

    internal TaggedValue(
        EntryKind kind, 
        byte           size, 
        byte           mode)
    {
        this.kind = kind;
        this.size = size;
        this.mode = mode;
    }

    /// <summary>
    /// Returns the third constructor argument, not the second; argument order matters.
    /// </summary>
    internal byte GetMode()
    {
        return this.mode;
    }

    internal byte GetSize()
    {
        return this.size;
    }

    internal EntryKind GetKind()
    {
        return this.kind;
    }
}
