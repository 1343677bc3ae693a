using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Blends a weapon's attack transform between its own pose (weight 0) and the pose of the item
    /// on its mounting slot (weight 1), so the weapon seems to leave the mount and return to it.
    /// Rebuild takes the transform's current pose as its own pose. With UpdateTarget, a pose that
    /// something else wrote to the transform since the last blend becomes the new own pose, so
    /// the blend follows an attack that moves the transform at the same time.
    /// </summary>
    public class ItemTransformBlend
    {
        private readonly Transform _transform;
        private readonly MountingSlot _slot;

        private Vector3 _targetPosition;
        private Quaternion _targetRotation;
        private Vector3 _appliedPosition;
        private Quaternion _appliedRotation;
        private bool _hasApplied;
        private float _weight;

        public ItemTransformBlend(Transform transform, MountingSlot slot)
        {
            _transform = transform;
            _slot = slot;
            Rebuild();
        }

        public bool UpdateTarget { get; set; }

        public float Weight => _weight;

        /// <summary>
        /// The mounted item's transform, or the slot's bone when the slot holds no item; null
        /// without a slot, in which case the blend leaves the transform on its own pose.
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

            _targetPosition = _transform.position;
            _targetRotation = _transform.rotation;
            _hasApplied = false;
        }

        public void ApplyWeight(float weight)
        {
            if (_transform == null)
            {
                return;
            }

            if (UpdateTarget && _hasApplied && WasMovedElsewhere())
            {
                _targetPosition = _transform.position;
                _targetRotation = _transform.rotation;
            }

            _weight = Mathf.Clamp01(weight);

            Vector3 position = _targetPosition;
            Quaternion rotation = _targetRotation;
            Transform mount = MountTransform;
            if (mount != null)
            {
                position = Vector3.Lerp(_targetPosition, mount.position, _weight);
                rotation = Quaternion.Slerp(_targetRotation, mount.rotation, _weight);
            }

            _transform.SetPositionAndRotation(position, rotation);
            _appliedPosition = _transform.position;
            _appliedRotation = _transform.rotation;
            _hasApplied = true;
        }

        /// <summary>
        /// A tween of the weight from one value to the other over duration seconds.
        /// </summary>
        public Tweener DoBlendWeight(float from, float to, float duration)
        {
            return DOTween.To(() => from, ApplyWeight, to, duration);
        }

        private bool WasMovedElsewhere()
        {
            if (_transform.position != _appliedPosition)
            {
                return true;
            }

            Quaternion current = _transform.rotation;
            float dot = current.x * _appliedRotation.x + current.y * _appliedRotation.y +
                        current.z * _appliedRotation.z + current.w * _appliedRotation.w;
            return Mathf.Abs(dot) < 0.99999f;
        }
    }
}
