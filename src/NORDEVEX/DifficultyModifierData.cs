using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One difficulty: how it is shown, how enemies, bosses and rewards change (modifiers are
    /// fractions, 0.25 is +25%), the waves it adds and what completing a run on it gives.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/DifficultyModifierData")]
    public class DifficultyModifierData : ScriptableObject
    {
        /// <summary>
        /// Meta currency given for completing a run on this difficulty.
        /// </summary>
        [Serializable]
        public struct RunCompletionReward
        {
            public int material1;
            public int material2;

            /// <summary>
            /// True when the reward gives nothing.
            /// </summary>
            public bool IsNull()
            {
                return material1 <= 0 && material2 <= 0;
            }

            /// <summary>
            /// The reward as rich text with the currency icons, e.g. "10 &lt;sprite name=IconsRes_0&gt;".
            /// </summary>
            public string ToIcon()
            {
                string text = "";
                if (material1 > 0)
                {
                    text = material1 + " <sprite name=IconsRes_0>";
                }
                if (material2 > 0)
                {
                    text += (text.Length > 0 ? ", " : "") + material2 + " <sprite name=IconsRes_1>";
                }
                return text;
            }
        }

        [Header("Display")]
        public DifficultyID difficultyID;
        public Color color = Color.white;
        public Sprite icon;

        [Header("Enemies")]
        public float enemyDamageModifier;
        public float enemyHealthModifier;
        public float enemySpeedModifier;
        public float enemyAmountModifier;
        /// <summary>Caps the speed of regular enemies per level with enemySpeedClampValue.</summary>
        public bool clampEnemieSpeed;
        public VectorStream enemySpeedClampValue;
        public bool NewElitesAppearModifier;
        public bool NewEnemiesAppearModifier;

        [Header("Elites")]
        public float eliteDamageModifier;
        public float eliteHealthModifier;
        public float eliteSpeedModifier;

        [Header("Bosses")]
        public float bossDamageModifier;
        public float bossHealthModifier;
        public float bossSpeedModifier;
        /// <summary>The final boss appears at the end of runs on this difficulty.</summary>
        public bool isFinalBoss;

        [Header("Rewards")]
        public float goldGainModifier;
        public float experienceGainModifier;
        /// <summary>Drop rate of meta currency from enemies.</summary>
        public float materialDropRate;
        public RunCompletionReward completionReward;

        [Header("Waves")]
        /// <summary>Overrides the level score profile when set.</summary>
        public LevelScores scoreProfile;
        public StapleWaveTemplate stapleWaveTemplate;

        /// <summary>
        /// The translated name ("UI_Difficulty_Data_{id}_Name").
        /// </summary>
        public string NameUI => TranslationUtil.GetTermTranslationSafe($"UI_Difficulty_Data_{difficultyID}_Name", difficultyID.ToString());

        /// <summary>
        /// Experience multiplier of a level on this difficulty: 1 plus the experience modifier, the
        /// same on every level.
        /// </summary>
        public float GetExpMod(int level)
        {
            return 1f + experienceGainModifier;
        }
    }
}
