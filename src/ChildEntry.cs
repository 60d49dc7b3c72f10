/// <summary>
/// An add-on (DLC) entry. Its parent item id is the revision of the game it belongs to; the parent
/// is set when that game takes it into its children.
/// </summary>
public class ChildEntry : ProductInstall
{
    private ProductInstall parent;

    private int parentItemId;

    public ProductInstall GetParent()
    {
        return parent;
    }

    public void SetParent(ProductInstall value)
    {
        parent = value;
    }

    public int GetParentItemId()
    {
        return parentItemId;
    }

    public void SetParentItemId(int value)
    {
        parentItemId = value;
    }
}
