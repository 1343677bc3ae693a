using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Converts prop prefabs to entity prefabs once each and hands out the cached results.
    /// </summary>
    public interface IEntityPropProvider
    {
        void Initialize();
        Entity ConvertEntity(GameObject entityPrefab);
        Entity GetConvertedEntityProp(EntityPropID entityPropID);
    }
}
