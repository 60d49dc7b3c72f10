/// <summary>
/// An add-on (DLC) entry. Its index is the revision of the game it belongs to; the parent is set
/// when that game takes it into its children.
/// </summary>
public class ChildEntry : ProductInstall
{
    private ProductInstall parent;

    private int index;

    public ProductInstall GetParent()
    {
        return parent;
    }

    public void SetParent(ProductInstall value)
    {
        parent = value;
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }
}
