using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A behaviour an item adds to the character: hooks the character calls for each placed item
    /// holding it (level start and end, dodge, elite kill, damage taken, each frame when
    /// IsContinuousUpdating, healing). Each hook does nothing by default.
    /// </summary>
    public abstract class ItemBehaviorRoutine : ScriptableObject
    {
        /// <summary>
        /// Set by Description when the text it returned was built from translated terms.
        /// </summary>
        [NonSerialized]
        public bool isTranslate;

        /// <summary>
        /// The routine gets OnUpdate every frame during the level.
        /// </summary>
        public virtual bool IsContinuousUpdating => false;

        public virtual void OnLevelStart(InstancedItem sourceItem)
        {
        }

        public virtual void OnLevelEnd(InstancedItem sourceItem)
        {
        }

        public virtual void OnUpdate(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
        }

        public virtual void OnDodge(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
        }

        public virtual void OnEliteKilled(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem, int count)
        {
        }

        public virtual void OnReceiveDamage(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
        }

        /// <summary>
        /// Passes the healing factor on from item to item; a routine may change it or lower the
        /// shared clamp. Unchanged by default.
        /// </summary>
        public virtual float ResolveHealingEffect(InstancedItem sourceItem, HealthRestorationSource restorationSource, float currentHealingFactor, ref float healingFactorMaxClamp)
        {
            return currentHealingFactor;
        }

        /// <summary>
        /// The tooltip text for the behaviour; empty for a routine that shows none.
        /// </summary>
        public virtual string Description()
        {
            return string.Empty;
        }
    }
}
