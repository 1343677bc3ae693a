namespace NORDEVEX
{
    /// <summary>
    /// Weight class an enemy belongs to; wave generation picks enemies whose meta type matches.
    /// </summary>
    public enum EnemyMetaType
    {
        ALL,
        LIGHT,
        MID,
        HEAVY
    }
}
