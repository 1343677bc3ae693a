using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Extra behaviour of a ranged weapon, on the weapon's object; Setup hands it its weapon when
    /// the weapon starts.
    /// </summary>
    public class RangedWeaponBehavior : MonoBehaviour
    {
        private StandardRangedWeapon _weapon;

        protected StandardRangedWeapon Weapon => _weapon;

        public virtual void Setup(StandardRangedWeapon weapon)
        {
            _weapon = weapon;
        }
    }
}
