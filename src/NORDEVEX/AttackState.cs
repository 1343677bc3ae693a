namespace NORDEVEX
{
    /// <summary>
    /// Phase of a weapon's attack, in the order they run.
    /// </summary>
    public enum AttackState
    {
        None,
        Anticipate,
        Attack,
        DisappearAfter
    }
}
