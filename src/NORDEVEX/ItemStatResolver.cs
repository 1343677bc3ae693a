/*
 * Derives a bonus from a powerup on the affected item. The first powerup whose ID matches
 * sourcePowerupID is scaled by value and rounded to a whole number, so 8 * 0.6 = 4.8 gives 5. The
 * result is 0 when the list is null or holds no match, and there is no description.
 */
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/ItemStatResolver")]
    public class ItemStatResolver : DynamicPowerUpResolver
    {
        public PowerUpStatID sourcePowerupID;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            if (affectedInstancedItem.ItemData.powerups != null)
            {
                var find = affectedInstancedItem.ItemData.powerups.FindIndex(x => x.powerupStatID == sourcePowerupID);
                if (find != -1)
                {
                    return Mathf.RoundToInt(affectedInstancedItem.ItemData.powerups[find].value * value);
                }
            }
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "";
        }
    }
}
