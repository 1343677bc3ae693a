/*
 * Serializable event and chance pair, plus an enum of thematic event types in which None is 0 and
 * the default.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ThematicEventChance
    {
        public ThematicEvent thematicEvent;
        public float chance;
    }

    public enum ThematicEventType
    {
        None,
        Obstacles,
        RootObstacles,
        TrapObstacles,
    }
}
