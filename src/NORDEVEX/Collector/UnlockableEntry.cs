/*
 * Serializable unlock record that pairs a Condition and an array of prerequisite Conditions with a
 * reward object and two integer material amounts.
 */
using System;
using FlexFramework.Excel;
using UnityEngine;

namespace NORDEVEX.Collector
{
    [Serializable]
    public struct UnlockableEntry
    {
        public Condition condition;
        public UnlockableScriptableObject unlockReward;
        public int rewardMaterial1;
        public int rewardMaterial2;
        public Condition[] prerequisites;
    }
}
