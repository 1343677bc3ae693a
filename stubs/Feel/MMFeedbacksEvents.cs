// Stand-in for MoreMountains.Feedbacks.MMFeedbacksEvents (Feel): the events a feedback player raises.
using System;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMFeedbacksEvents
    {
        public UnityEvent OnPlay = new UnityEvent();

        public UnityEvent OnComplete = new UnityEvent();
    }
}
