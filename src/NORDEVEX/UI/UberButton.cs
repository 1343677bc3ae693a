/*
 * Wraps a Button with a text label and an optional overlay, so setting IsInteractable also shows
 * the overlay and switches the text color. It raises OnHighlight when the pointer enters and when
 * EmitOnHighlight is called.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UberButton : MonoBehaviour, IPointerEnterHandler
    {
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected Button button;
        [SerializeField] protected Image interactableOverlayImage;
        public bool useInteractableOverlayImage = false;

        public event Action OnHighlight;

        [Header("Text Color")] 
        public bool enableTextColorChange;
        public Color textColorNormal;
        public Color textColorDisabled;

        public Button Button => button;

        public TextMeshProUGUI Text => text;

        public virtual bool IsInteractable
        {
            // Selectable.IsInteractable also checks parent CanvasGroups, so this can read false
            // right after being set true.
            get => button.IsInteractable();
            set
            {
                // The overlay is shown while the button is not interactable.
                if (useInteractableOverlayImage)
                    interactableOverlayImage.gameObject.SetActive(!value);
                
                if(enableTextColorChange) 
                    text.color = value ? textColorNormal : textColorDisabled;
                
                button.interactable = value;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            OnHighlight?.Invoke();
        }

        public virtual void EmitOnHighlight()
        {
            OnHighlight?.Invoke();
        }
    }
}
