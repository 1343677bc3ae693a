// Stand-in for MoreMountains.Feedbacks.MMFeedback (Feel): one feedback of a player, found by its label.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public abstract class MMFeedback : MonoBehaviour
    {
        public string Label = "MMFeedback";

        /// <summary>How long the feedback runs once played, in seconds.</summary>
        internal virtual float Duration => 0f;

        internal abstract void Play();
    }
}
