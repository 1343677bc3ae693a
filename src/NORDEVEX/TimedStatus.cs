/*
 * Timed status effects numbered implicitly, from Stunned at 0 to Motivated at 30. Inserting or
 * reordering members shifts every later value and changes what stored integers decode to.
 */
using FlexFramework.Excel;

namespace NORDEVEX
{
    public enum TimedStatus
    {
        Stunned,
        Scared,
        Blinded,
        Cursed,
        Entangled,
        Mesmerized,
        Burned,
        Frost,
        OutOfExistence,
        Enraged,
        Bleed,
        Frenzied,
        MoraleHit,
        Grief,
        DefensiveForm,
        SpiritCursed,
        Poisoned,
        MermaidCursed,
        Hasten,
        Statis,
        Frozen,
        Quickened,
        Furioused,
        Tortured,
        Zealed,
        Drunken,
        Relaxed,
        Heightened,
        Charmed,
        Aroused,
        Motivated,
    }
}
