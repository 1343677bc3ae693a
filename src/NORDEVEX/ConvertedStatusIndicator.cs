using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// A status effect's indicator prefabs after conversion to entity prefabs.
    /// </summary>
    public struct ConvertedStatusIndicator
    {
        public StatusEffectID statusID;
        public Entity entityPrefab;
        public Entity entityPrefabLowQuality;
        public Entity additionalEntityPrefab;
    }
}
