namespace NORDEVEX
{
    /// <summary>
    /// Muzzle flash effects that ImpactManager.SpawnMuzzle plays; None plays nothing.
    /// </summary>
    public enum MuzzleID
    {
        None
    }
}
