// Stand-in for MoreMountains.Feedbacks.MMFeedbacks (Feel): plays its feedbacks, raising OnPlay, then OnComplete once the longest has run.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        /// <summary>The feedbacks this player plays, set in the inspector.</summary>
        public List<MMFeedback> Feedbacks = new List<MMFeedback>();

        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        private Coroutine _completion;

        /// <summary>Readies the player: a play still running is dropped without completing.</summary>
        public virtual void Initialization()
        {
            if (_completion != null)
            {
                StopCoroutine(_completion);
                _completion = null;
            }
        }

        /// <summary>Plays every feedback; an inactive or disabled player plays nothing.</summary>
        public virtual void PlayFeedbacks()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            Events.OnPlay.Invoke();
            float duration = 0f;
            foreach (var feedback in Feedbacks)
            {
                if (feedback)
                {
                    feedback.Play();
                    duration = Mathf.Max(duration, feedback.Duration);
                }
            }
            if (_completion != null)
            {
                StopCoroutine(_completion);
                _completion = null;
            }
            if (duration <= 0f)
            {
                Events.OnComplete.Invoke();
                return;
            }
            _completion = StartCoroutine(CompleteAfter(duration));
        }

        private IEnumerator CompleteAfter(float duration)
        {
            yield return new WaitForSeconds(duration);
            _completion = null;
            Events.OnComplete.Invoke();
        }
    }
}
