/*
 * Serializable triple of integers: min, max and value.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct KillDataSelector
    {
        public int min;
        public int max;
        public int value;
    }
}
