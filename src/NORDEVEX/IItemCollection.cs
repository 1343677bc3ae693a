namespace NORDEVEX
{
    /// <summary>
    /// A set of owned items that can be asked whether it still holds one. Implemented by
    /// InventoryGrid.
    /// </summary>
    public interface IItemCollection
    {
        bool ContainsItem(InstancedItem instancedItem);
    }
}
