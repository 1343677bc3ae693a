/*
 * Serializable float value tagged with the PowerUpStatID it belongs to.
 */
using System;
using FlexFramework.Excel;

namespace NORDEVEX
{
    [Serializable]
    public struct PowerUpTextData
    {
        public float value;
        public PowerUpStatID powerUpStatID;
    }
}
