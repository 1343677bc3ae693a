using System;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Durations, eases and curves of one weapon attack: the anticipation (or appear), the attack
    /// itself and the disappearance. Speeds are durations in seconds.
    /// </summary>
    [Serializable]
    public struct TimingProfile
    {
        /// <summary>
        /// Tween runs a phase as an eased tween; Curve samples the phase's curve over normalized
        /// time, which also lets the attack triggers fire.
        /// </summary>
        public enum TimingMode
        {
            Tween,
            Curve
        }

        /// <summary>
        /// How the weapon leaves once the attack is done.
        /// </summary>
        public enum EffectType
        {
            ScaleDecrease,
            Dissolve,
            Fade,
            Both
        }

        [Header("Appear")]
        public float appearSpeed;
        public Ease appearEase;
        public bool hasAppearFadeTime;
        public float appearFadeSpeed;

        [Header("Anticipate")]
        public TimingMode anticipateMode;
        /// <summary>Point of the slash curve (0 to 1) the weapon starts from.</summary>
        public float anticipateStart;
        public float anticipateSpeed;
        public Ease anticipateEase;
        public AnimationCurve anticipateCurve;

        [Header("Attack")]
        public TimingMode attackMode;
        public float attackSpeed;
        public Ease attackEase;
        public AnimationCurve attackCurve;

        [Header("Disappear")]
        public EffectType disappearType;
        public float disappearSpeed;
        public Ease disappearEase;
    }
}
