namespace NORDEVEX
{
    /// <summary>
    /// Identifies an enemy type. The int value indexes the per-type alive counts in
    /// AutoSpawnManager, and summon commands carry it as an int.
    /// </summary>
    public enum EnemyID
    {
        Succubus_Melee,
        Succubus_Range
    }
}
