using System.Reflection;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Extra behaviour of a melee weapon, on the weapon's object. The weapon calls a hook only
    /// when the behavior defines it, that is when a subclass overrides the hook's method.
    /// </summary>
    public class MeleeWeaponBehavior : MonoBehaviour
    {
        private StandardMeleeWeapon _weapon;
        private bool? _definesTrigger;

        protected StandardMeleeWeapon Weapon => _weapon;

        public virtual void Setup(StandardMeleeWeapon weapon)
        {
            _weapon = weapon;
        }

        public bool IsBehaviorDefined(AttackBehaviorID behaviorID)
        {
            switch (behaviorID)
            {
                case AttackBehaviorID.Trigger:
                    _definesTrigger ??= Overrides(nameof(AttackTrigger), typeof(AttackTrigger), typeof(AttackTriggerData));
                    return _definesTrigger.Value;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Called when one of the attack's triggers fires. The base behavior handles no trigger.
        /// </summary>
        public virtual void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
        }

        private bool Overrides(string methodName, params System.Type[] parameterTypes)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, parameterTypes, null);
            return method != null && method.DeclaringType != typeof(MeleeWeaponBehavior);
        }
    }
}
