using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An item held on a persistent anchor of an IAnchorProvider; the provider animates the anchor
    /// and, while the item has a live target, keeps it aimed at that target.
    /// </summary>
    public interface IAnchoredItem
    {
        bool HasAimLiveTarget { get; }

        /// <summary>Whether the provider should aim the item at its live target this frame.</summary>
        bool UpdateAimLiveTarget { get; }

        LiveAimTarget AimLiveTarget { get; }

        /// <summary>Whether the anchor may move to a spot that sees the target while the item acts.</summary>
        bool FreeUpdateAnchorOnAction { get; }

        /// <summary>Scales the anchor's idle rotation.</summary>
        float RotationModifier { get; }

        void AimAt(Vector3 position);

        void ClearAim();

        /// <summary>Speed the anchor follows its spot with at this distance, or null for the provider's own.</summary>
        float? CustomSpeedSimulation(float distance);
    }
}
