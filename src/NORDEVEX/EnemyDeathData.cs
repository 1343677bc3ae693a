namespace NORDEVEX
{
    /// <summary>
    /// One enemy death collected by the ECS systems; batches of these feed experience and the
    /// spawner's kill counts.
    /// </summary>
    public struct EnemyDeathData
    {
        public EnemyID enemyID;
        public bool isElite;
        public int exp;
    }
}
