using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One spot for a 3D item (shop offer or spare slot): its transform, its local position and
    /// the item object standing there (null when the spot is empty). A value type; change a copy
    /// and write it back to the list.
    /// </summary>
    [Serializable]
    public struct PositionShop3DData
    {
        public Transform transform;
        public Vector3 position;
        public GameObject item;
    }
}
