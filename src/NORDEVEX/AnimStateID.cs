namespace NORDEVEX
{
    /// <summary>
    /// States of the frame animator. IDLE is 0, so an animator that was never set reads as idle.
    /// </summary>
    public enum AnimStateID
    {
        IDLE = 0,
        ATTACK1 = 1,
        CHARGE_START = 2,
        CHARGE_LOOP = 3,
        Spawn_Ground = 4,
        Spawn_Flying = 5,
        Boss_ATTACK1 = 6,
        Boss_ATTACK2_LEFT = 7,
        Boss_ATTACK2_RIGHT = 8,
    }
}
