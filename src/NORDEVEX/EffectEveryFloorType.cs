namespace NORDEVEX
{
    /// <summary>
    /// A floor-wide effect that a combination rule switches on while its item is placed.
    /// </summary>
    public enum EffectEveryFloorType
    {
        None = 0,
        MARKED_ENEMY
    }
}
