using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One weighted decor prefab.
    /// </summary>
    [Serializable]
    public struct DecorPrefabChance
    {
        public GameObject prefab;
        public int chance;
        public bool useInstanceMaterial;
    }
}
