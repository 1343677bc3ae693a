using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Blends the model of a weapon's attack instance (the instance's first child, the part that
    /// is seen) between its rest pose on the instance (weight 0) and the pose of the item on its
    /// mounting slot (weight 1), so the weapon seems to leave the mount and return to it. The
    /// instance itself stays where the attack puts it: the attacks read and move it while the
    /// blend runs. Rebuild takes the model's current local pose as its rest pose. With
    /// UpdateTarget the rest pose follows the instance as the attack moves it; without, it stays
    /// where the instance was at Rebuild. An instance without a child is blended itself, from its
    /// pose at Rebuild.
    /// </summary>
    public class ItemTransformBlend
    {
        private readonly Transform _transform;
        private readonly MountingSlot _slot;

        private Vector3 _restLocalPosition;
        private Quaternion _restLocalRotation = Quaternion.identity;
        private Vector3 _rebuiltPosition;
        private Quaternion _rebuiltRotation = Quaternion.identity;
        private float _weight;

        public ItemTransformBlend(Transform transform, MountingSlot slot)
        {
            _transform = transform;
            _slot = slot;
            Rebuild();
        }

        public bool UpdateTarget { get; set; }

        public float Weight => _weight;

        /// <summary>The part that is blended: the instance's first child, or the instance.</summary>
        private Transform Model => _transform.childCount > 0 ? _transform.GetChild(0) : _transform;

        /// <summary>
        /// The mounted item's transform, or the slot's bone when the slot holds no item; null
        /// without a slot, in which case the blend leaves the model on its rest pose.
        /// </summary>
        private Transform MountTransform
        {
            get
            {
                if (_slot == null)
                {
                    return null;
                }

                return _slot.ItemTransform != null ? _slot.ItemTransform : _slot.Transform;
            }
        }

        public void Rebuild()
        {
            if (_transform == null)
            {
                return;
            }

            _rebuiltPosition = _transform.position;
            _rebuiltRotation = _transform.rotation;
            var model = Model;
            if (model != _transform)
            {
                _restLocalPosition = model.localPosition;
                _restLocalRotation = model.localRotation;
            }
        }

        public void ApplyWeight(float weight)
        {
            if (_transform == null)
            {
                return;
            }

            _weight = Mathf.Clamp01(weight);

            var model = Model;
            Vector3 restPosition = _rebuiltPosition;
            Quaternion restRotation = _rebuiltRotation;
            if (model != _transform)
            {
                var parentPosition = UpdateTarget ? _transform.position : _rebuiltPosition;
                var parentRotation = UpdateTarget ? _transform.rotation : _rebuiltRotation;
                restPosition = parentPosition + parentRotation * Vector3.Scale(_transform.lossyScale, _restLocalPosition);
                restRotation = parentRotation * _restLocalRotation;
            }

            Vector3 position = restPosition;
            Quaternion rotation = restRotation;
            Transform mount = MountTransform;
            if (mount != null)
            {
                position = Vector3.Lerp(restPosition, mount.position, _weight);
                rotation = Quaternion.Slerp(restRotation, mount.rotation, _weight);
            }

            model.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// A tween of the weight from one value to the other over duration seconds.
        /// </summary>
        public Tweener DoBlendWeight(float from, float to, float duration)
        {
            return DOTween.To(() => from, ApplyWeight, to, duration);
        }
    }
}
