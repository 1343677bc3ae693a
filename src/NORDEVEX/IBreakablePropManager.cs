using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Breaks props and chests into pieces, plays their effects and handles the item bomb.
    /// </summary>
    public interface IBreakablePropManager
    {
        int GetNumberGold { get; }
        void SpawnBreakProp(Entity propEntity);
        void ClearBreakProp(Entity chestEntity);
        void SetPropDistortion(Entity chestEntity);
        void SpawnDust(Entity propEntity);
        void AddForce(Entity chestEntity);
        void SetupItemBombPulsating(Entity bombEntity);
        void SetupItemBombExplosion(Entity propEntity);
        void SpawnBombExplosionVFX(float3 position);
        void SpawnLootRay(Entity propEntity, float3 spawnPosition, BreakableEntityType pickUpType);
        void ProcessQuestBreakBarrel(int c);
        void HandleOnClearMap();
    }
}
