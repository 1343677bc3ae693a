/*
 * Serializable record of a position, a radius and a prop name.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PositionHadPlacedProp
    {
        public Vector3 position;
        public float radius;
        public string propName;
    }
}
