/*
 * Pops damage-number prefabs at a fixed offset above the hero: heals rounded to whole numbers, a
 * dodge word that uses number zero, and nullified amounts as given. The hero position provider is
 * resolved from the shared container on first use and cached; until then, the object's own
 * transform stands in.
 */
using DamageNumbersPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Pops numbers and words up over the hero: heals, dodges and hits that were nullified.
    /// </summary>
    public class PlayerDamageNumber : MonoBehaviour, IDamageNumberProvider
    {
        [SerializeField] private DamageNumber healthNumber;
        [SerializeField] private DamageNumber dodgedText;
        [SerializeField] private DamageNumber nullifiedNumber;
        /// <summary>
        /// Added to the hero position, so popups appear two units above it by default.
        /// </summary>
        [SerializeField] private Vector3 offset = new Vector3(0f, 2f, 0f);

        private IHeroPositionProvider _heroPositionProvider;

        /// <summary>
        /// Shows the healed amount, rounded to a whole number.
        /// </summary>
        public void SpawnHealthNumber(float value)
        {
            Spawn(healthNumber, Mathf.RoundToInt(value));
        }

        public void SpawnDodgedText()
        {
            Spawn(dodgedText, 0f);
        }

        public void SpawnNullifiedNumber(float value)
        {
            Spawn(nullifiedNumber, value);
        }

        private void Spawn(DamageNumber prefab, float number)
        {
            // An unassigned prefab skips that kind of popup.
            if (!prefab)
            {
                return;
            }

            prefab.CreateNew(number, HeroPosition() + offset);
        }

        private Vector3 HeroPosition()
        {
            // Once resolved, the provider is kept; while the shared container is null, each call
            // tries again.
            if (_heroPositionProvider == null && CoreLifetimeScope.SharedContainer != null)
            {
                _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            }

            return _heroPositionProvider != null ? _heroPositionProvider.GetTargetPosition() : transform.position;
        }
    }
}
