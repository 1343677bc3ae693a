/*
 * Serializable map theme ID paired with a float chance.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ThematicChance
    {
        public MapThemeID themeID;
        public float chance;
    }
}
