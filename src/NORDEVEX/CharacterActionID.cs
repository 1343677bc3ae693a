namespace NORDEVEX
{
    /// <summary>
    /// The actions a hero can trigger with a button; the "Skill" button activates DASH.
    /// </summary>
    public enum CharacterActionID
    {
        DASH,
    }
}
