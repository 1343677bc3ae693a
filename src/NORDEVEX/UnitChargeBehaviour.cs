namespace NORDEVEX
{
    /// <summary>
    /// What a charge does when it ends: stop where it is, or stop and turn back to face the hero.
    /// </summary>
    public enum UnitChargeBehaviour
    {
        Stop = 0,
        FaceHero = 1,
    }
}
