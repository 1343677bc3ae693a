/*
 * Forwards pointer enter and exit on this object to the nearest IUICharacterClassPreviewInfo in
 * its parents to show and hide the perk info. The target is looked up in Start.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UICharacterClassPreviewHandlePointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        IUICharacterClassPreviewInfo _uiCharacterClassPreviewInfo;

        private void Start()
        {
            _uiCharacterClassPreviewInfo = GetComponentInParent<IUICharacterClassPreviewInfo>();
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            _uiCharacterClassPreviewInfo.ShowInforPerk();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _uiCharacterClassPreviewInfo.HideInforPerk();
        }

    }
}
