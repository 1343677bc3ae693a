/*
 * Base class for screens keyed by a ScreenID: Show activates the object and raises OnShow, and
 * Hide deactivates it, then raises OnHide followed by eventSetNullHightlightCellObject.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    public class UIScreenBase : MonoBehaviour
    {
        [SerializeField] private ScreenID _screenID;
        
        public ScreenID ScreenID => _screenID;
        
        public event System.Action OnShow;
        public event System.Action OnHide;
        public event System.Action eventSetNullHightlightCellObject;

        public virtual void Show()
        {
            gameObject.SetActive(true);
            OnShow?.Invoke();
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
            OnHide?.Invoke();
            eventSetNullHightlightCellObject?.Invoke();
        }
    }
}
