/*
 * Serializable duration and speed floats for a sword wave.
 */
using System;
using FlexFramework.Excel;

namespace NORDEVEX
{
    [Serializable]
    public struct SwordWaveSetup
    {
        public float duration;
        public float speed;
    }
}
