namespace NORDEVEX
{
    /// <summary>
    /// Trap kinds. TrapManager keys its converted prefabs by the int value and reads the default
    /// box geometry from the prefab of value 0, Spikes.
    /// </summary>
    public enum TrapID
    {
        Spikes = 0,
        Poison = 1
    }
}
