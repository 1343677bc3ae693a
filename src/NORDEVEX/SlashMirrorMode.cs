namespace NORDEVEX
{
    /// <summary>
    /// Whether successive slashes are mirrored. NONE is the same as NoMirror. ALTERNATE flips the
    /// side on every slash; RandomizeOnBegin flips a coin for the first side, then alternates.
    /// </summary>
    public enum SlashMirrorMode
    {
        NoMirror,
        ALTERNATE,
        RandomizeOnBegin,

        NONE = NoMirror
    }
}
