namespace NORDEVEX
{
    /// <summary>
    /// Identifies an enemy type. The int value indexes the per-type alive counts in
    /// AutoSpawnManager, and summon commands carry it as an int, so every enemy a run spawns,
    /// its bosses too, has its value here.
    /// </summary>
    public enum EnemyID
    {
        Succubus_Melee,
        Succubus_Range,
        Boss_Level10,
        Final_Boss
    }
}
