/*
 * Extends DynamicStatConverter with a movement condition. bonusType chooses whether the bonus
 * applies while standing still or while moving, and bonusMode chooses where the amount comes from.
 * The amount is the source item's intrinsic stat times value, the inherited converter's result, or
 * value alone; outside the condition it is 0. While stationary, GetDescription delegates to the
 * converter in powerup mode and otherwise fills stationary or movement templates.
 */
using UnityEngine;
using I2.Loc;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/HeroStationaryResolver")]
    public class HeroStationaryResolver : DynamicStatConverter
    {
        public enum BonusType
        {
            Stationary,
            Move
        }
        public enum BonusMode
        {
            ItemStatID, PowerUpStatID,None
        }
        public BonusType bonusType = BonusType.Stationary;
        public BonusMode bonusMode = BonusMode.ItemStatID;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            if ((bonusType == BonusType.Stationary && moveProvider.IsStationary) || (bonusType == BonusType.Move && !moveProvider.IsStationary))
            {
                if (bonusMode == BonusMode.ItemStatID)
                {
                    // Item mode needs a source item that has the itemStatID intrinsic stat;
                    // otherwise the method falls through to 0.
                    if (sourceInstancedItem != null)
                    {

                        if (sourceInstancedItem.GetIntrinsicStat(itemStatID, out float val))
                        {
                            return val * value;
                        }
                    }
                }
                else if (bonusMode == BonusMode.PowerUpStatID)
                {
                    // Uses the base converter's dynamic stat, multiplier and upper limit.
                    return base.Resolve(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
                }
                else
                {
                    return value;
                }
            }
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UI.UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            string _powerupName = "";

            // Base damage uses its own term, as in the base converter.
            if (powerupStatID == PowerUpStatID.Damage && isDamageBase)
            {
                _powerupName = "PowerUpStat_DamageBase";
            }
            else
            {
                _powerupName = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            }

            string powerupName = TranslationUtil.GetTermTranslationSafe(_powerupName);
            Color valueColor = value > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatValueNegative;
            if (bonusType == BonusType.Stationary)
            {
                isTranslate = true;
                // Item mode has no stationary text.
                if (bonusMode == BonusMode.ItemStatID)
                {
                    return "";

                }
                    else if (bonusMode == BonusMode.PowerUpStatID)
                {
                    return base.GetDescription(powerUpStatID);
                }
                else
                {
                    // A zero value produces no text, and the sign picks the _Add or _Sub template.
                    if (value == 0) return "";
                    string _sub = value > 0 ? "_Add" : "_Sub";
                    return TranslationUtil.GetTermTranslationSafe("HeroStationaryResolver_Stationary" + _sub).Replace("{0}", $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{value}</color> {powerupName}");
                }

            }
            else if (bonusType == BonusType.Move)
            {
                // Movement uses one template for every bonusMode.
                return TranslationUtil.GetTermTranslationSafe("HeroStationaryResolver_Movement").Replace("{0}", $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{value}</color> {powerupName}");
            }

            return descriptionText;
        }
    }
}
