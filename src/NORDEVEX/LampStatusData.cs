/*
 * Serializable pair of floats: a duration and a base slow value.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct LampStatusData
    {
        public float duration;
        public float slowValueBase;
    }
}
