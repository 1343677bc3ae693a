using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Layout of the inventory screen for one screen shape: scales and the shop's 3D item places.
    /// </summary>
    [Serializable]
    public class ResolutionDefinition
    {
        /// <summary>
        /// Places of the shop's 3D items, read by index with the shop's serialized slots.
        /// </summary>
        [Serializable]
        public class ShopItem3DPositions
        {
            public List<Vector3> listPositionContainItemShop3D = new List<Vector3>();
            public List<Vector3> listPositionItemShop3D = new List<Vector3>();
            public Vector2 minMaxAxisX;
            public Vector2 minMaxAxisZ;
            public float offsetCenterAxisZ;
            public float maxDistanceFromMiddle;
        }

        public ResolutionMode resolutionMode;
        public float inventoryRatioScale = 1f;
        public float shopRatioScale = 1f;
        public ShopItem3DPositions shopItem3DPositions = new ShopItem3DPositions();
    }
}
