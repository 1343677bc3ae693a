namespace NORDEVEX
{
    /// <summary>
    /// Damage dealt to a unit that shares its health through a health link.
    /// </summary>
    public struct HealthLinkHit
    {
        public int linkID;
        public float damage;
    }
}
