// Stand-in for MoreMountains.Feedbacks.MMFeedbackSetActive (Feel): activates its target object when played.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbackSetActive : MMFeedback
    {
        public GameObject TargetGameObject;

        internal override void Play()
        {
            if (TargetGameObject)
            {
                TargetGameObject.SetActive(true);
            }
        }
    }
}
