using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Makes the entity of a breakable prop's prefab breakable: its prop id, its health and the
    /// tile whose pieces it breaks into (BreakablePropComponent).
    /// </summary>
    public class BreakablePropAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [SerializeField] private EntityPropID breakPropID;
        [SerializeField] private float hp = 10f;
        [SerializeField] private int tile;
        [SerializeField] private bool canSpawnDust = true;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            dstManager.AddComponentData(entity, new BreakablePropComponent
            {
                breakPropID = breakPropID,
                hp = hp,
                parameters = new float4(tile, 0f, 0f, 0f),
                canSpawnDust = canSpawnDust
            });
        }
    }
}
