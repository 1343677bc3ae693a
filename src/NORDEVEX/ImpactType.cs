namespace NORDEVEX
{
    /// <summary>
    /// What a hit leaves behind: an effect from ImpactManager's list, gold, or a poison cloud.
    /// None (the default of an attack) leaves nothing.
    /// </summary>
    public enum ImpactType
    {
        None,
        Explode,
        ConvertToNormalDamage,
        GenerateGoldOnHit,
        GenerateGoldOnKillBigEnemy,
        GenerateGoldOnKillSmallEnemy,
        GenerateGoldOnKillingMarkedEnemy,
        GoldGainOnHit,
        GoldGainWhenKillNormalEnemy,
        GoldGainWhenKillEliteEnemy,
        PoisonCloud
    }
}
