namespace NORDEVEX
{
    /// <summary>
    /// What an enemy ability does once it fires: spawn the entity of its spawnID, or run the
    /// action of its actionID. None never fires.
    /// </summary>
    public enum UnitAbilityType
    {
        None = 0,
        Spawn = 1,
        Action = 2,
    }
}
