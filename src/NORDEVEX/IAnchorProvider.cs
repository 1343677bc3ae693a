using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Hands out anchor points around the hero (or a boss) for the items it carries: temporary
    /// positions that are free again after a short use, and persistent anchors that an item holds
    /// until it releases them.
    /// </summary>
    public interface IAnchorProvider
    {
        /// <summary>Parent of the temporary anchor points.</summary>
        Transform ContainerTransform { get; }

        Vector3 GetTemporaryAnchor(float usageTimeModifier);

        AnchorHandle GetPersistentAnchor(IAnchoredItem item);

        void ReleasePersistentAnchor(AnchorHandle anchorHandle);

        /// <summary>Parents the transform to the anchor, which then carries and animates it.</summary>
        void Mount(AnchorHandle anchorHandle, Transform mountObjectTransform);
    }
}
