/*
 * Trigger zone for the monolith. When a collider carrying a Hero component enters, it raises
 * eventOnTrigger with true, HeroActions.Monolith and a null slot; when one leaves, it raises false
 * and HeroActions.None. Enter and exit feedbacks play only while DataManager reports the monolith
 * activated.
 */
using System;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;

namespace NORDEVEX
{
    public class MonolithController : MonoBehaviour
    {
        public event Action<bool, HeroActions, CharacterSelectSlot> eventOnTrigger;

        [SerializeField]
        private MMFeedbacks feedbackEnter;

        [SerializeField]
        private MMFeedbacks feedbackExit;

        [SerializeField]
        private ShaderController shaderController;

        void Start()
        {
            // The shader effect is switched on only while the monolith is not activated; otherwise
            // its inspector enabled state is kept.
            if (!DataManager.Instance.IsMonolithActivated)
            {
                shaderController.enabled = true;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.GetComponent(typeof(Hero)))
            {
                eventOnTrigger?.Invoke(true, HeroActions.Monolith, null);
            }

            // This check does not test for a Hero, so any collider entering plays the feedback
            // once the monolith is activated.
            if (feedbackEnter && DataManager.Instance.IsMonolithActivated)
            {
                feedbackEnter.PlayFeedbacks();
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.GetComponent(typeof(Hero)))
            {
                eventOnTrigger?.Invoke(false, HeroActions.None, null);
            }

            if (feedbackExit && DataManager.Instance.IsMonolithActivated)
            {
                feedbackExit.PlayFeedbacks();
            }
        }
    }
}
