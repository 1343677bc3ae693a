namespace NORDEVEX
{
    /// <summary>
    /// Where a heal comes from. Two spellings are in use for three of the sources; each pair is
    /// one value, so a heal sent under one name is recognised under the other (item heals pass
    /// the no-regeneration check, player regeneration is what recovery reductions clamp, and
    /// life steal is kept out of the healing statistics).
    /// </summary>
    public enum HealthRestorationSource
    {
        Default = 0,
        CHARACTER_REGEN = 1,
        Player = CHARACTER_REGEN,
        ITEM_ACTIVE = 2,
        Item = ITEM_ACTIVE,
        LIFE_STEAL = 3,
        LifeSteal = LIFE_STEAL,
        FLOOR_BONUS = 4,
    }
}
