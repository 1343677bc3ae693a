/*
 * A TMP_Dropdown subclass that lets controller input scroll its open list. Opening the list by
 * submit or click fires OnInstantiateItemDone, which runs PreSetup: it collects the item objects,
 * works out how many rows fit, scrolls to the current value and subscribes to the settings
 * controller's hide and select events. Each frame, when not in keyboard-and-mouse mode, AutoScroll
 * keeps the selected item inside a visible window tracked by startRow and endRow, and remembers it
 * in nextGameObject for SelectDropdown. DestroyItem marks the list as gone and unsubscribes, which
 * stops the scrolling.
 */
using NORDEVEX;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsDropdown : TMP_Dropdown
    {
        /// <summary>
        /// startRow and endRow are option indices of the first and last rows currently inside the
        /// viewport, and visibleRow is how many rows fit.
        /// </summary>
        int numberRow = 0;
        RectTransform content;
        int visibleRow;
        private List<GameObject> listItem = new List<GameObject>();
        RectTransform viewport;
        private RectTransform item;
        private float startRow;
        private float endRow;
        private bool isDestroy;
        private GameObject nextGameObject;

        public Action OnInstantiateItemDone;

        protected override void Awake()
        {
            base.Awake();
            OnInstantiateItemDone += PreSetup;
        }

        protected override void Start()
        {
            base.Start();
            viewport = transform.Find("Template").Find("Viewport") as RectTransform;
            // Rows that fit = viewport height / item height, rounded. For example, 300 / 60 gives
            // 5, so the first window covers rows 0 to 4.
            visibleRow = (int)Math.Round(viewport.rect.height / (viewport.transform.Find("Content").Find("Item") as RectTransform).rect.height);
            startRow = 0;
            endRow = visibleRow - 1;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            GetComponentInParent<UISettingsController>().ExitSelectDropDown();
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);
            // The base call opens the list, so the "Dropdown List" object exists when PreSetup
            // looks it up.
            OnInstantiateItemDone?.Invoke();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OnInstantiateItemDone -= PreSetup;
        }

        /// <summary>
        /// The dropdown calls this as the list is torn down. The isDestroy flag halts AutoScroll,
        /// and unsubscribing keeps the controller from calling into a closed list.
        /// </summary>
        protected override void DestroyItem(DropdownItem item)
        {
            isDestroy = true;

            var settingsController = GetComponentInParent<UISettingsController>();

            if (settingsController)
            {
                settingsController.OnHideDropdown -= HideDropdown;
                settingsController.OnSelectDropdown -= SelectDropdown;
            }

            nextGameObject = null;
            base.DestroyItem(item);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            // Marks the settings controller as controlling an element, which
            // UISettingsDropdownController requires before it moves through the list items.
            GetComponentInParent<UISettingsController>().IsControlElement = true;
            OnInstantiateItemDone?.Invoke();
        }
        public void NavigateDropdown(Selectable sel)
        {
            if (sel != null && sel.IsActive())
            {
                EventSystem.current.SetSelectedGameObject(sel.gameObject);
            }
        }

        protected void Update()
        {
            AutoScroll();
        }

        /// <summary>
        /// Runs only while a list is open, in a non-keyboard-and-mouse control state, and with one
        /// of the collected list items selected. The option index is the sibling index minus 1
        /// because child 0 of the content is skipped when items are collected.
        /// </summary>
        void AutoScroll()
        {
            if (EventSystem.current == null)
                return;

            if (isDestroy)
                return;

            var selected = EventSystem.current.currentSelectedGameObject;

            if (selected == null)
                return;

            var cursorManager = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.ICursorManager>();

            if (cursorManager.GameControlState == NORDEVEX.ControlState.KeyboardAndMouse)
                return;

            if (!listItem.Any())
                return;

            if (listItem.All(item => item.GetInstanceID() != selected.GetInstanceID()))
            {
                return;
            }

            int value = selected.transform.GetSiblingIndex() - 1;
            nextGameObject = selected;
            AutoScrollToSelecting(value);
        }

        /// <summary>
        /// The viewport is looked up again under the live "Dropdown List", because Start measured
        /// the template instead.
        /// </summary>
        protected void PreSetup()
        {
            viewport = transform.Find("Dropdown List").Find("Viewport") as RectTransform;
            content = viewport.transform.Find("Content") as RectTransform;
            item = viewport.transform.Find("Content").Find("Item") as RectTransform;

            visibleRow = (int)Math.Round(viewport.rect.height / item.rect.height);

            if (content == null)
            {
                Debug.LogError("Content is null, something wrong");
                return;
            }

            numberRow = options.Count;

            if (numberRow == 0)
                return;

            // Starts at child 1, so child 0 of the content is left out and option i lines up with
            // child i + 1.
            for (int i = 1; i <= numberRow; i++)
            {
                listItem.Add(content.GetChild(i).gameObject);
            }

            // These are provisional values. With visibleRow 5 they give startRow 1 and endRow 5,
            // so the scroll call below repositions for any value outside rows 2 to 4.
            endRow = visibleRow;
            startRow = endRow - visibleRow + 1 < 0 ? 0 : endRow - visibleRow + 1;

            AutoScrollToSelecting(value);

            isDestroy = false;

            var settingsController = GetComponentInParent<UISettingsController>();

            if (settingsController)
            {
                // Subscribes only when the event has no handler, so opening the list again does
                // not stack handlers.
                if (settingsController.OnHideDropdown == null)
                    settingsController.OnHideDropdown += HideDropdown;

                if (settingsController.OnSelectDropdown == null)
                    settingsController.OnSelectDropdown += SelectDropdown;
            }
        }

        private void HideDropdown()
        {
            OnCancel(null);
        }

        /// <summary>
        /// Commits the item last reached by AutoScroll as the dropdown's value, so the choice made
        /// with the controller is applied when the controller fires its select event.
        /// </summary>
        private void SelectDropdown()
        {
            // Select component using for UI controller element
            if (nextGameObject == null)
                return;

            if (listItem.All(item => item.GetInstanceID() != nextGameObject.GetInstanceID()))
            {
                return;
            }

            int value = nextGameObject.transform.GetSiblingIndex() - 1;
            this.value = value;
        }

        /// <summary>
        /// Scrolls the content so that row index is inside the window, moving by whole item
        /// heights. Negative indices are ignored.
        /// </summary>
        void AutoScrollToSelecting(int index)
        {
            if (index < 0)
            {
                return;
            }

            // When the index is above the window, that row becomes the top. With item height 60
            // and index 2, the content y becomes 120 and the window becomes rows 2 to 6.
            if (index < startRow)
            {
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, index * item.rect.height);
                startRow = index;
                endRow = startRow + visibleRow - 1;
            }

            else if (index >= endRow)
            {
                // When the index is at or below the bottom, the content is moved so that row index
                // is the last visible row. With visibleRow 5 and index 7, the move is 3 rows, or
                // 180 at height 60, and the window becomes rows 3 to 7.
                int indexMove = index - visibleRow + 1;

                content.anchoredPosition = new Vector2(content.anchoredPosition.x, indexMove * item.rect.height);

                if (index == endRow)
                {
                    // No change startRow and endRow
                    return;
                }

                // The window moves down so index is the bottom row, clamped to the last item, and
                // startRow stays at zero or more.
                endRow = index > listItem.Count - 1 ? listItem.Count - 1 : index;
                startRow = endRow - visibleRow + 1 < 0 ? 0 : endRow - visibleRow + 1;
            }
        }
    }
}
