/*
 * Turns a button list into tabs keyed by an enum T, and raises events when the active tab changes
 * or a tab is hovered. Awake selects the first button and wires each button's click and hover.
 * While Focused, the "Switch Left" and "Switch Right" inputs cycle tabs by invoking the target
 * button's click, so input and mouse share one path.
 */
using System;
using UnityEngine.Events;

namespace NORDEVEX.UI
{
    public class UIListTab<T> : UIChangeTypeItemList where T : Enum
    {
        public event Action<T> OnActiveTabChanged;
        public event Action<T> OnTabHovered;

        private T activeID;
        private int activeIndex;
        private bool focused;
        
        public bool Focused
        {
            get => focused;
            set => focused = value;
        }

        private void Awake()
        {
            activeIndex = 0;
            UnselectAllButtons();
            if (_listButton.Count > 0)
            {
                // The cast through object lets each button's Type be unboxed as T.
                activeID = (T)(object)_listButton[0].Type;
                _listButton[0].SelectButton(colorSelect);

                for (var index = 0; index < _listButton.Count; index++)
                {
                    var btn = _listButton[index];
                    // The index is copied into a local so that each listener captures its own
                    // value rather than the shared loop variable.
                    var i = index;
                    _listButton[index].ButtonTypeItemList.onClick.AddListener(() => OnNewTabActivated(btn, i));
                    _listButton[index].OnHovered += () => OnButtonHovered(btn, i);
                }
            }
            
        }

        private void OnButtonHovered(UIButtonTypeItemList button, int index)
        {
            OnTabHovered?.Invoke((T)(object)button.Type);
        }

        private void OnNewTabActivated(UIButtonTypeItemList button, int index)
        {
            // Clicking the tab that is already active changes nothing and raises no event. This
            // includes the first tab right after Awake.
            if (activeIndex == index)
            {
                return;
            }
            activeID = (T)(object)button.Type;
            activeIndex = index;
            UpdateSelectedButton(activeID);
            OnActiveTabChanged?.Invoke(activeID);
        }
        
        private void Update()
        {
            if (!focused)
                return;

            HandleSwitchTab();
        }

        private void HandleSwitchTab()
        {
            var targetIndex = activeIndex;

            if (UIGetInputRewired.Instance.GetButtonDown("Switch Right"))
            {
                // Both directions wrap around: with four tabs, right from index 3 goes to 0, and
                // left from 0 goes to 3.
                targetIndex = (activeIndex + 1) % _listButton.Count;
            }
            else if (UIGetInputRewired.Instance.GetButtonDown("Switch Left"))
            {
                targetIndex = activeIndex == 0 ? _listButton.Count - 1 : activeIndex - 1;
            }

            if (targetIndex != activeIndex)
            {
                _listButton[targetIndex].ButtonTypeItemList.onClick?.Invoke();
            }
        }
    }
}
