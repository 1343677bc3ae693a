using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// A rule asset that works out a bonus to powerupStatID (or to the item stat itemStatID) from
    /// the run's state. value is the rule's factor. Subclasses say how much in Resolve, and may
    /// instead act on the character stat, add tags or set pieces, or act at level start.
    /// </summary>
    public abstract class DynamicPowerUpResolver : ScriptableObject
    {
        public PowerUpStatID powerupStatID;
        public ItemStatID itemStatID;
        public float value;

        /// <summary>
        /// The resolver is reapplied to the runtime bonus table while playing.
        /// </summary>
        public bool resolverRuntime;

        /// <summary>
        /// Its runtime bonus is dropped once its item leaves the inventory.
        /// </summary>
        public bool removeBonusValueWhenSold;

        /// <summary>
        /// Set by GetDescription when the text it returned was built from translated terms.
        /// </summary>
        [NonSerialized]
        public bool isTranslate;

        /// <summary>
        /// The bonus works on the character stat, through ResolveCharacterStat.
        /// </summary>
        public virtual bool ModifyCharacterStat => false;

        /// <summary>
        /// With ModifyCharacterStat, the bonus is worked out again on every stat read rather than
        /// once per stat rebuild.
        /// </summary>
        public virtual bool ModifyCharacterStatDynamically => false;

        public virtual bool IsDynamicAddSetBonus => false;

        public abstract float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem);

        /// <summary>
        /// Resolve with the character's stat and movement providers from the shared container.
        /// </summary>
        public float Resolve(InstancedItem affectedInstancedItem = null, InstancedItem sourceInstancedItem = null)
        {
            var statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var moveProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
            return Resolve(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
        }

        /// <summary>
        /// The bonus added to the character stat when ModifyCharacterStat is set; by default the
        /// same amount as Resolve.
        /// </summary>
        public virtual float ResolveCharacterStat(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return Resolve(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
        }

        /// <summary>
        /// Extra set pieces the resolver adds, with their effectiveness and the tags they count
        /// for; none by default.
        /// </summary>
        public virtual int ResolveDynamicAddSetBonus(out float bonusEffectiveness, out List<ItemTag> affectCategories)
        {
            bonusEffectiveness = 0f;
            affectCategories = new List<ItemTag>();
            return 0;
        }

        /// <summary>
        /// The tag the resolver gives its item; none by default.
        /// </summary>
        public virtual ItemTag ResolveDynamicTag()
        {
            return null;
        }

        /// <summary>
        /// Called for each placed item holding the resolver when a level starts; nothing by
        /// default.
        /// </summary>
        public virtual void OnLevelStart(InstancedItem instancedItem)
        {
        }

        /// <summary>
        /// The tooltip text for the rule.
        /// </summary>
        public abstract string GetDescription(PowerUpStatID powerUpStatID);
    }
}
