namespace NORDEVEX
{
    /// <summary>
    /// How an enemy config releases its enemies over its spawn duration. Simultaneous is the
    /// older name of EvenlySpread and shares its value, so configs made with it (elites, bosses,
    /// random template picks) go through the evenly spread path of AutoSpawnManager.
    /// </summary>
    public enum SpawnMode
    {
        Instantly = 0,
        EvenlySpread = 1,
        Simultaneous = EvenlySpread,
        Burst = 2
    }
}
