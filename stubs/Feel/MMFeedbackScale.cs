// Stand-in for MoreMountains.Feedbacks.MMFeedbackScale (Feel): a scale punch on a target; keeps its target and duration, draws nothing.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbackScale : MMFeedback
    {
        public Transform AnimateScaleTarget;

        public float AnimateScaleDuration = 0.2f;

        internal override float Duration => AnimateScaleDuration;

        /// <summary>The punch only shows: the target ends at the scale it started from.</summary>
        internal override void Play()
        {
        }
    }
}
