/*
 * Serializable lock tag tween settings: pin and tag transforms, a duration, the delay between pin
 * and tag, lock and unlock positions, and shake settings.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX.UI
{
    [Serializable]
    public struct LockTagAnimationSetup
    {
        public Transform pinTransform;
        public Transform tagTransform;
        public float duration;
        public float delayBetweenPinAndTag;
        public Vector3 startLockPosition;
        public Vector3 targetUnlockPosition;
        [Header("Shake Buy Button When Lock")]
        public float durationShake;
        public Vector3 targetRotate;
        /// <summary>
        /// RotateMode is the DOTween enum that sets how targetRotate is applied.
        /// </summary>
        public RotateMode rotateMode;
    }
}
