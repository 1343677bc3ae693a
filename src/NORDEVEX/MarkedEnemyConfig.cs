/*
 * Serializable tuning for marked enemies: extra gold on kill, health modifiers for normal and
 * elite enemies, a speed modifier and a melee power increase.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct MarkedEnemyConfig
    {
        public GoldGivingOnHit extraGoldOnKillMarkedEnemy;
        public float markedEnemyHealthMod;
        public float markedEliteHealthMod;
        public float markedEnemySpeedMod;
        public float increaseMeleePowerValue;
    }
}
