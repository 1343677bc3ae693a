using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Prefabs of the props spawned as entities, the status effect indicators, the currency props
    /// by gold value, and the settings of each breakable drop type.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EntityPropManifest")]
    public class EntityPropManifest : ScriptableObject
    {
        public List<PropEntry> props = new List<PropEntry>();
        public List<StatusIndicator> statusIndicators = new List<StatusIndicator>();
        /// <summary>
        /// Each currency prop stands for gold values from its min up to the next prop's min.
        /// </summary>
        public List<CurrencyProp> currenciesProps = new List<CurrencyProp>();
        public List<BreakablePropID> breakableEntityTypes = new List<BreakablePropID>();

        /// <summary>
        /// The prefab of the first entry with this id, or null when there is none.
        /// </summary>
        public GameObject GetPrefab(EntityPropID propID)
        {
            int index = props.FindIndex(x => x.propID == propID);
            return index >= 0 ? props[index].prefab : null;
        }

        /// <summary>
        /// The settings of this drop type; a type with no entry gets defaults (attract distance 0).
        /// </summary>
        public BreakablePropID GetBreakableEntityTypeData(BreakableEntityType type)
        {
            int index = breakableEntityTypes.FindIndex(x => x.type == type);
            return index >= 0 ? breakableEntityTypes[index] : new BreakablePropID { type = type };
        }

        [Serializable]
        public struct PropEntry
        {
            public EntityPropID propID;
            public GameObject prefab;
        }

        [Serializable]
        public struct StatusIndicator
        {
            public StatusEffectID statusID;
            public GameObject indicatorPrefab;
            public GameObject indicatorPrefabLowQuality;
            public GameObject indicatorPrefabAdditional;
        }

        [Serializable]
        public struct CurrencyProp
        {
            public EntityPropID propID;
            public int min;
        }
    }
}
