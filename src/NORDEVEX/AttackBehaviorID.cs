namespace NORDEVEX
{
    /// <summary>
    /// The hooks a MeleeWeaponBehavior can handle; Trigger is MeleeWeaponBehavior.AttackTrigger.
    /// </summary>
    public enum AttackBehaviorID
    {
        Trigger
    }
}
