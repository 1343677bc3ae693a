/*
 * Floats a name label over a world object. Show stores the target and places the label at the
 * screen point anchorHeight units above it, and Update keeps following until Hide clears the
 * target. UpdateData shows the translated archetype name, or "???" when locked.
 */
using UnityEngine;
using TMPro;
using MoreMountains.Feedbacks;

namespace NORDEVEX.UI
{
    public class UICharacterInfo : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI txtCharacterName;
        [SerializeField]
        private float anchorHeight = 3f;
        [SerializeField]
        private MMShaker shaker;
        private Transform _trackedTransform;

        public void Hide()
        {
            gameObject.SetActive(false);
            _trackedTransform = null;
        }

        public void Show(Transform targetTransform)
        {
            _trackedTransform = targetTransform;
            // Positioned before activation so the label does not appear for a frame at its old
            // position.
            TrackPosition();
            gameObject.SetActive(true);
            shaker.enabled = true;
        }

        private void TrackPosition()
        {
            var worldPos = _trackedTransform.position + new Vector3(0, anchorHeight, 0);
            var uiCam = Camera.main;
            // Without a main camera the position is left unchanged.
            if (uiCam != null)
            {
                transform.position = uiCam.WorldToScreenPoint(worldPos);
            }
        }

        private void Update()
        {
            if (_trackedTransform != null) TrackPosition();
        }

        public void UpdateData(CharacterArchetypeData data, bool isUnlocked)
        {
            if (isUnlocked)
            {
                var archetypeName = $"Character_{data.archetypeID}_Name";
                txtCharacterName.text = TranslationUtil.GetTermTranslationSafe(archetypeName);
                return;
            }

            txtCharacterName.text = "???";
        }
    }
}
