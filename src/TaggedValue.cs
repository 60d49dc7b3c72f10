#pragma warning disable

/// <summary>
/// An immutable triple: a tag plus two byte values. Each byte field can only hold 0 to 255.
/// </summary>
internal struct TaggedValue
{
    private readonly byte percentSpeedActual;

    private readonly byte percentTotal;

    private readonly EntryKind resultType;

    internal TaggedValue(
        EntryKind resultType, 
        byte           percentTotal, 
        byte           percentSpeedActual)
    {
        this.resultType = resultType;
        this.percentTotal = percentTotal;
        this.percentSpeedActual = percentSpeedActual;
    }

    /// <summary>
    /// Returns the third constructor argument, not the second; argument order matters.
    /// </summary>
    internal byte GetMinor()
    {
        return this.percentSpeedActual;
    }

    internal byte GetMajor()
    {
        return this.percentTotal;
    }

    internal EntryKind GetTag()
    {
        return this.resultType;
    }
}
