using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A box centred on position where enemies may not spawn; only size.x and size.z are checked.
    /// </summary>
    [Serializable]
    public struct PositionAvoidSpawnEnemy
    {
        public string name;
        public Vector3 position;
        public Vector3 size;
    }
}
