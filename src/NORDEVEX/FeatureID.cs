namespace NORDEVEX
{
    /// <summary>
    /// Game features that quests (or passive upgrades) unlock.
    /// </summary>
    public enum FeatureID
    {
        TemporaryPosition = 0,
        Optimisation_Mode = 1
    }
}
