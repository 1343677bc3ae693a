/*
 * Serializable pair: a minimum magic power for a range and its shield value.
 */
using System;
using FlexFramework.Excel;

namespace NORDEVEX
{
    [Serializable]
    public struct MagicConvertToShieldValue
    {
        public float magicPowerRangeMin;
        public float shieldValue;
    }
}
