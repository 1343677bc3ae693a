using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The spots where the shop's 3D items stand, and the light over the hovered one.
    /// Implemented by ShopItem3DPosition.
    /// </summary>
    public interface IShopItem3DProvider
    {
        event Action OnUpdatePosition;

        List<PositionShop3DData> GroupListItemSpawnPosition { get; }
        List<PositionShop3DData> Items3DPositionSpawn { get; }
        Vector3 OffsetLightPosition { get; }
        Vector3 OffsetLightRotation { get; }

        void SetupPosition(ResolutionDefinition data);
        void ResetPosition();
        void ArrangePosition();
        void HandleOnExpansion();
        void SetLightObject(Vector3 position, Quaternion rotation);
        void StartLight();
        void EndLight();
    }
}
