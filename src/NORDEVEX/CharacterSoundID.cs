namespace NORDEVEX
{
    /// <summary>
    /// A character's own sounds; each character data maps them to a sound bundle.
    /// </summary>
    public enum CharacterSoundID
    {
        Hurt,
        Die,
        Dash,
    }
}
