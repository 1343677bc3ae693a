using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Makes the entity of a trap tile's prefab a trap of its kind (TrapComponent); the trap manager
    /// gives it its timings when the map places it.
    /// </summary>
    public class TrapAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [SerializeField] private TrapID trapID;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            dstManager.AddComponentData(entity, new TrapComponent { trapID = trapID });
        }
    }
}
