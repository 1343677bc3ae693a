namespace NORDEVEX
{
    /// <summary>
    /// Rolls what a broken prop drops and gives the settings of each drop type.
    /// </summary>
    public interface IBreakableEntityProvider
    {
        BreakableEntityType GetRandomType();
        float GetAttractDistance(BreakableEntityType breakableEntityType);
        BreakablePropID GetBreakableEntityTypeData(BreakableEntityType breakableEntityType);
    }
}
