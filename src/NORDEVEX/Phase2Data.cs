/*
 * Serializable floats: the health threshold that starts phase two, its setup duration and a
 * weapon-fall reset time.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]

    public struct Phase2Data
    {
        public float healthThresholdStartPhase2;
        public float durationSetupPhase2;
        public float timeResetWeaponFall;

    }
}
