namespace NORDEVEX
{
    /// <summary>
    /// What a proc point gives instead of running the weapon's proc handler.
    /// </summary>
    public enum ItemGivingOnHitID
    {
        None = 0,
        GenerateGold = 1,
        GenerateGoldOnKillingMarkedEnemy = 2,
    }
}
