/*
 * Serializable set of four Vector2 fields, one for each skill from one to four, each holding a
 * minimum and maximum attack range.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct RangeAttackSkill
    {
        public Vector2 minMaxAttackRangeSkill1;
        public Vector2 minMaxAttackRangeSkill2;
        public Vector2 minMaxAttackRangeSkill3;
        public Vector2 minMaxAttackRangeSkill4;
    }
}
