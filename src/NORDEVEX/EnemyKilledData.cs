using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// An enemy killed, with the weapon instance whose hit killed it (0 for none); also handed to
    /// the kill-with-status handlers, keyed there by the status it carried.
    /// </summary>
    public struct EnemyKilledData
    {
        public EnemyID enemyID;
        public int instancedID;
        public float3 position;
        public bool isElite;
    }
}
