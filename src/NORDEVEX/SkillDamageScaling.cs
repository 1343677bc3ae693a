/*
 * Serializable float damage scaling factors, one for each of four skills.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct SkillDamageScaling
    {
        public float skill1;
        public float skill2;
        public float skill3;
        public float skill4;
    }
}
