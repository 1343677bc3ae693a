/*
 * Grants a bonus only while the hero's movement state, as reported by the movement provider,
 * matches the configured condition: standing still by default, or moving when requireMovement is
 * set. The bonus is either value itself or value per secondaryValue units of a secondary stat read
 * from the stat provider. GetDescription builds the matching translated condition text. Two
 * serialized flags drive the base class's ModifyCharacterStat properties.
 */
using I2.Loc;
using System;
using UnityEngine;
using VContainer;
namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/HeroStationaryConvertStatResolver")]
    public class HeroStationaryConvertStatResolver : DynamicPowerUpResolver
    {
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;
        public bool modifyCharacterStatDynamicallyOverride;
        public bool modifyCharacterStatOverride = true;


        public bool requireMovement = false;

        /// <summary>
        /// Each asset chooses through these serialized flags whether it modifies character stats
        /// and whether it does so dynamically.
        /// </summary>
        public override bool ModifyCharacterStat => modifyCharacterStatOverride;
        public override bool ModifyCharacterStatDynamically => modifyCharacterStatDynamicallyOverride;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // Logs on every resolve, with a second log on the armor path.
            Debug.Log("HeroStationaryConvertStatResolver resolve " + moveProvider.IsStationary.ToString() + " secondaryStat" + secondaryStatID.ToString() + "armor " + statProvider.Armor.ToString());
            // True exactly when IsStationary differs from requireMovement; otherwise the bonus is
            // 0.
            if ((moveProvider.IsStationary && !requireMovement) || (!moveProvider.IsStationary && requireMovement))
            {
                if (secondaryStatID==PowerUpStatID.None)
                {
                    return value;
                }
                else if(secondaryStatID == PowerUpStatID.Armor)
                {
                    // Armor is read directly from the provider: armor 30, secondaryValue 10 and
                    // value 2 give 6.
                    var needToGet = statProvider.Armor / secondaryValue * value;
                    Debug.Log("HeroStationaryConvertStatResolver resolve " + moveProvider.IsStationary.ToString() + " secondaryStat" + secondaryStatID.ToString() + "armor "+ statProvider.Armor.ToString() + "-> " + needToGet.ToString());
                    return needToGet;

                }
                else
                {
                    // Any other secondary stat comes from the character's stat block by its ID.
                    return statProvider.CharacterStat.GetStatByID(secondaryStatID) / secondaryValue * value;
                }
            }
            else
            {
                return 0;
            }
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UI.UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            string powerupName = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string itemName = I2TermsUtility.GetItemStat(itemStatID);
            Color valueColor = value > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatValueNegative;
            isTranslate = true;


            string effectValue="";
                // A powerup stat takes priority over an item stat; with neither set, effectValue
                // stays empty.
                if (powerupStatID != PowerUpStatID.None)
                {
                    effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{value}{Powerup.GetSuffix(powerupStatID, false)}</color> {TranslationUtil.GetTermTranslationSafe(powerupName)}";

                }
                else if (itemStatID != ItemStatID.None)
                {
                    effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{value}{Powerup.GetSuffix(itemStatID, false)}</color> {TranslationUtil.GetTermTranslationSafe(itemName)}";
                }


            // With a secondary stat, requireMovement picks the template and {1} shows
            // secondaryValue with its suffix and the secondary stat name. Without one, the
            // stationary condition template receives only the effect.
            if (secondaryStatID != PowerUpStatID.None)
            {
                string groundtTemplate = TranslationUtil.GetTermTranslationSafe(requireMovement ? "HeroConvertStatResolver_Movement" : "HeroConvertStatResolver_Stationary");



                string moveStatName = I2TermsUtility.GetPowerup(secondaryStatID.ToString());
                string moveStat = $"{secondaryValue}{Powerup.GetSuffix(secondaryStatID, false)} {TranslationUtil.GetTermTranslationSafe(moveStatName)}";
                return groundtTemplate.Replace("{0}", effectValue).Replace("{1}", moveStat);
            }




            return TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_Condition_Stationary").Replace("{0}", (effectValue));
        }
    }
}
