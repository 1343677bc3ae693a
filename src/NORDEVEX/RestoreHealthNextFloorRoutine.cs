/*
 * At each level start, restores health equal to the current value of a chosen stat and describes
 * that stat.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/RestoreHealthNextFloorRoutine")]
    public class RestoreHealthNextFloorRoutine : ItemBehaviorRoutine
    {
        public PowerUpStatID powerUpStatID;

        public override void OnLevelStart(InstancedItem sourceItem)
        {
            // Services are resolved from the shared container on every call rather than cached.
            ICharacterStatProvider characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            ICharacterActor characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            // Negative stat values are clamped to 0, so nothing is restored for them.
            var stat = Mathf.Max(0.0f, characterStatProvider.CharacterStat.GetStatByID(powerUpStatID));
            characterActor.RestoreHealthpoint(stat, false, false, HealthRestorationSource.Item, false);
        }

        public override string Description()
        {
            string powerUp = TranslationUtil.GetTermTranslationSafe(powerUpStatID.ToString().GetPowerup());
            var str = TranslationUtil
                .GetTermTranslationSafe("BEHAVIOR_RestoreHealthNextFloor")
                .Replace("{0}", powerUp);

            isTranslate = true;

            return str;
        }
    }
}
