/// <summary>
/// A top-level game entry, made for a GameDTO of the catalog.
/// </summary>
public class NovaGameItem : ProductInstall
{
}
