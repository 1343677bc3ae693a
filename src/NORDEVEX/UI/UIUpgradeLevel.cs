/*
 * A level marker whose background image is visible only while IsOn is true. Setup retargets every
 * MMFeedbackSetActive and MMFeedbackScale entry in the given MMFeedbacks to this marker's
 * background. PlayFeedBacks does that before playing, so one feedback set can animate whichever
 * marker is played.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIUpgradeLevel : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Image background;
        private bool isOn;

        public bool IsOn
        {
            get { return isOn;}
            set
            {
                isOn = value;
                // Assigning IsOn immediately shows or hides the background.
                background.enabled = IsOn;
            }
        }
        
        
        public void Setup(MMFeedbacks feedbacks)
        {
            // A null feedbacks set is ignored. Entries of other feedback types keep their targets.
            if (feedbacks)
            {
                foreach (var v in feedbacks.Feedbacks)
                {
                    if (v is MMFeedbackSetActive vActive)
                    {
                        vActive.TargetGameObject = background.gameObject;
                    }else if (v is MMFeedbackScale scale)
                    {
                        scale.AnimateScaleTarget = background.gameObject.transform;
                    }
                }
            }
        }

        public void PlayFeedBacks(MMFeedbacks feedbacks)
        {
            // Retargeting happens before every play, so a set shared by several markers animates
            // only the one passed here.
            Setup(feedbacks);
            if (feedbacks)
            {
                feedbacks.PlayFeedbacks();
            }
        }
    }
}
