namespace NORDEVEX
{
    /// <summary>
    /// The settings of each type of drop that a broken prop leaves.
    /// </summary>
    public interface IBreakableEntityProvider
    {
        BreakablePropID GetBreakableEntityTypeData(BreakableEntityType breakableEntityType);
    }
}
