/*
 * Serializable float min and max paired with a shield value.
 */
using System;
using FlexFramework.Excel;

namespace NORDEVEX
{
    [Serializable]
    public struct ShieldValueConvertSelector
    {
        public float min;
        public float max;
        public float shieldValue;
    }
}
