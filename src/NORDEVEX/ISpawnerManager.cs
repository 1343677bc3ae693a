using Unity.Collections;

namespace NORDEVEX
{
    /// <summary>
    /// What the ECS systems ask of the enemy spawner: counting the enemies that died.
    /// </summary>
    public interface ISpawnerManager
    {
        void UpdateCounting(NativeList<EnemyDeathData> deathCollector);
    }
}
