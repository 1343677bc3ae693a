/*
 * Plays a throttled hover sound when keyboard or gamepad navigation moves the selection onto a
 * different item under the scroll view's content panel. While the pointer is over this object,
 * Update skips the check entirely. lastSelected remembers the last item that sounded, so each
 * change of selection plays at most one sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIDropdownTemplateSetting : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform contentPanel;
        private RectTransform selectedRectTransform;
        private GameObject lastSelected;
        private bool mouseHover = false;

        void Start()
        {
            // contentPanel is not serialized, so it always comes from the ScrollRect on this
            // object; without that component this line throws.
            if (contentPanel == null)
                contentPanel = GetComponent<ScrollRect>().content;
        }

        protected void Update()
        {
            if (!mouseHover)
            {
                PlayeItemHoverSound();
            }
        }

        private void PlayeItemHoverSound()
        {
            if (EventSystem.current == null)
                return;
            var currentSelected = EventSystem.current.currentSelectedGameObject;
            if (currentSelected == null)
                return;
            if (contentPanel == null)
                return;
            // Only direct children of the content panel count as items, so a selection elsewhere,
            // or on a nested selectable, makes no sound.
            if (currentSelected.transform.parent != contentPanel.transform)
                return;
            // Without this check the sound would fire every frame while an item stays selected.
            if (currentSelected == lastSelected)
                return;
            lastSelected = currentSelected;
            SoundManager.Instance.PlayThrottledUISound(GameSoundID.UIButtonHoverSFX);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            mouseHover = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            mouseHover = false;
        }
    }
}
