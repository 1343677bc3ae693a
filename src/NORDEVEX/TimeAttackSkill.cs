/*
 * Serializable set of four ActionTimeData values, one for each skill from one to four.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct TimeAttackSkill
    {
        public ActionTimeData timeAttackSkill1;
        public ActionTimeData timeAttackSkill2;
        public ActionTimeData timeAttackSkill3;
        public ActionTimeData timeAttackSkill4;
    }
}
