/*
 * Plays UI sounds when the pointer hovers over or presses the attached object, and offers public
 * methods that trigger the same sounds from code. The hover sound plays once per enter until the
 * pointer exits, and the press sound is skipped for a Button that is not interactable.
 */
using NORDEVEX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIItemSFX : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public GameSoundID onPointerEnterSoundID = GameSoundID.UI_CursorMove;
        public GameSoundID onPointerDownSoundID = GameSoundID.UI_CursorAccept;

        bool _entered = false;

        public void OnPointerDown(PointerEventData eventData)
        {
            var button = GetComponent<Button>();
            // With no Button component the press sound always plays. With one, it plays only when
            // the button is interactable.
            if (button == null || button.IsInteractable())
            {
                SoundManager.Instance.PlayUISound(onPointerDownSoundID);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_entered)
            {
                // _entered stays set until OnPointerExit, so further enter events without an exit
                // play nothing.
                _entered = true;
                SoundManager.Instance.PlayThrottledUISound(onPointerEnterSoundID);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _entered = false;
        }
        
        public void PlayClickSfx() => SoundManager.Instance.PlayUISound(onPointerDownSoundID);
        public void PlayHoverSfx() => SoundManager.Instance.PlayThrottledUISound(onPointerEnterSoundID);
    }
}
