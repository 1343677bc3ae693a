using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// What the ECS systems ask of the enemy spawner: summons and spawns, death counting, and
    /// per-type movement values.
    /// </summary>
    public interface ISpawnerManager
    {
        void ExecuteSummonCommand(AbilityCommand summonCommand);
        Entity ExecuteSpawnCommand(EnemyID enemyID, float3 position);
        void LoadTransformPoints(NativeList<float3> list);
        void UpdateCounting(NativeList<EnemyDeathData> deathCollector);
        float GetCurrentEnemySpeed(EnemyID enemyID);
        float GetEnemyHitDistance(EnemyID enemyID);
        Entity SpawnEnemy(EnemyID enemyID, bool isBoss, float cullChance, bool relocate, bool isStationary, float lifetime, bool isLevelBoss, float3 statsModifier);
        Entity SpawnBossEnemy(EnemyID enemyID, bool keepAlive);
        Entity SpawnEliteEnemy(EnemyID enemyID, bool keepAlive);
    }
}
