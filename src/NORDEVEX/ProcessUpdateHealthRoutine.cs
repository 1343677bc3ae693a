/*
 * Drains health as a percentage of max health until it falls to a threshold, and describes the
 * drain. OnUpdate accumulates fractional loss in bounsHealth and subtracts only whole points. It
 * adds each applied amount to the floor's damage-taken tally. The accumulator is cleared at level
 * start and whenever health is at or below the threshold. With isRecoveryHP set, loss is still
 * accumulated but never applied.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/ProcessUpdateHealthRoutine")]
    public class ProcessUpdateHealthRoutine : ItemBehaviorRoutine
    {
        /// <summary>
        /// Percentage of max health lost per second in continuous mode, or per call otherwise.
        /// </summary>
        public float percentHealth;
        /// <summary>
        /// Percentage of max health below which the drain stops.
        /// </summary>
        public float thresholdMaxHealth;
        public bool isContinuousUpdatingHP;
        public bool isRecoveryHP;
        public string description;

        /// <summary>
        /// Fractional loss carried between calls until a whole point can be applied.
        /// </summary>
        private float bounsHealth = 0f;

        public override bool IsContinuousUpdating => isContinuousUpdatingHP;
        public override void OnUpdate(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            float maxHealth = statProvider.MaxHealth;
            float threahHold = maxHealth * thresholdMaxHealth / 100f;
            float health = statProvider.Health;
            float healthReduction = maxHealth * percentHealth / 100f;
            
            float hr1 = healthReduction * Time.deltaTime;
            // In continuous mode loss is scaled by frame time. Otherwise the full amount is added
            // on each call.
            bounsHealth += isContinuousUpdatingHP ? hr1 : healthReduction;

            int intBounsHealth = Mathf.FloorToInt(bounsHealth);

            if (!isRecoveryHP)
            {
                if (health <= threahHold)
                {
                    bounsHealth = 0f;
                    return;
                };

                // Only applies once the whole-point backlog exceeds one second's worth. For
                // example, with max 200 and 1%, the per-second amount is 2, so 3 points come off
                // roughly every 1.5 s.
                if (intBounsHealth > healthReduction && health > threahHold)
                {
                    float result = health - intBounsHealth;
                    statProvider.Health = Mathf.Min(result, maxHealth);
                    statProvider.TakeDamagedOnFloor += intBounsHealth;
                    bounsHealth -= intBounsHealth;
                }
            }
        }

        public override void OnLevelStart(InstancedItem sourceItem)
        {
            bounsHealth = 0;
        }

        public override string Description()
        {
            var temp = description;
            if (isContinuousUpdatingHP && !isRecoveryHP)
            {
                // Only the continuous drain has translated text, with {0} the per-second
                // percentage and {1} the threshold. Other modes return the raw description.
                temp = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_ReduceHealth_UpdatedRoutine", temp);
                temp = temp.Replace("{0}", $"{percentHealth}%").Replace("{1}", $"{thresholdMaxHealth}%");
                isTranslate = true;
            }

            return temp;
        }
    }
}
