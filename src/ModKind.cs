/// <summary>
/// Where a mod comes from; stored as a byte in the mod manifest.
/// </summary>
public enum ModKind : byte
{
    Vanilla,
    Official,
    Workshop,
    Local
}
