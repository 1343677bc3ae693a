/*
 * Two serializable enums, each with its first member at 0 as the default: LERP and OLDEST.
 */
using System;

namespace DamageNumbersPro
{
    [System.Serializable]
    public enum MoveType
    {
        LERP,
        VELOCITY
    }

    [Serializable]
    public enum AbsorberType
    {
        OLDEST,
        NEWEST
    }
}
