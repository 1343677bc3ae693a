using System.Collections.Generic;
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
        Entity ConvertManagedEntity(GameObject entityPrefab);
        void ClearManagedEntities();
        Entity GetConvertedEntityProp(EntityPropID entityPropID);
        List<ConvertedStatusIndicator> GetConvertedStatusIndicators();
        void SpawnEntityProp(EntityPropID prop, float radius, float y = 3f);
    }
}
