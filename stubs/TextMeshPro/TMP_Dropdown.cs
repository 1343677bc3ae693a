// Stand-in for TMPro.TMP_Dropdown (TextMeshPro): options, the chosen value and its caption, and the list it opens from its template.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Keeps the options, value and caption text, and opens its list by copying the template and
    /// stacking rows by the template row's height; unlike TextMeshPro, it adds no blocker behind
    /// the list, sets no caption or item images and closes the list at once without fading.
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            internal string Text => m_Text;
        }

        /// <summary>One row of the open list: its toggle, text and rectangle.</summary>
        protected internal class DropdownItem : MonoBehaviour
        {
            [SerializeField] internal TMP_Text m_Text;
            [SerializeField] internal Toggle m_Toggle;
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private TMP_Text m_ItemText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private UnityEvent<int> m_OnValueChanged = new UnityEvent<int>();

        private GameObject _list;
        private readonly List<DropdownItem> _items = new List<DropdownItem>();

        public List<OptionData> options => m_Options;

        public UnityEvent<int> onValueChanged => m_OnValueChanged;

        public TMP_Text captionText => m_CaptionText;

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        public virtual void OnCancel(BaseEventData eventData) => Hide();

        protected override void Awake()
        {
            base.Awake();
            if (m_Template)
            {
                m_Template.gameObject.SetActive(false);
            }
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            DestroyList();
            base.OnDisable();
        }

        /// <summary>Called for each row as the open list is torn down; the rows go with the list.</summary>
        protected virtual void DestroyItem(DropdownItem item)
        {
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        private void RefreshShownValue()
        {
            if (m_CaptionText)
            {
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].Text ?? "" : "";
            }
        }

        /// <summary>
        /// Opens the list: a copy of the template named "Dropdown List" next to it, with one row per option made from
        /// the template's row (which stays first, inactive), stacked downwards; the chosen row is on and selected.
        /// </summary>
        private void Show()
        {
            var template = m_Template;
            if (!IsActive() || !IsInteractable() || _list != null || template == null)
            {
                return;
            }
            var rowToggle = template.GetComponentInChildren<Toggle>(true);
            if (rowToggle == null)
            {
                Debug.LogError("The dropdown template is not valid. The template must have a child GameObject with a Toggle component serving as the item.", template);
                return;
            }
            var row = rowToggle.GetComponent<DropdownItem>();
            if (row == null)
            {
                row = rowToggle.gameObject.AddComponent<DropdownItem>();
                row.m_Toggle = rowToggle;
                row.m_Text = m_ItemText != null ? m_ItemText : rowToggle.GetComponentInChildren<TMP_Text>(true);
            }

            template.gameObject.SetActive(true);
            // The copy stays where the template is; TextMeshPro also moves the list to fit inside
            // its canvas, flipping it to the other side of the dropdown when needed, which this
            // stub never does.
            _list = Instantiate(template.gameObject, template.parent, false);
            _list.name = "Dropdown List";
            _list.SetActive(true);

            var itemTemplate = _list.GetComponentInChildren<DropdownItem>(true);
            var content = itemTemplate.transform.parent;
            itemTemplate.gameObject.SetActive(true);
            float rowHeight = itemTemplate.transform is RectTransform rowRect ? rowRect.sizeDelta.y : 0f;
            var start = itemTemplate.transform.localPosition;

            _items.Clear();
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = Instantiate(itemTemplate, content, false);
                item.gameObject.name = "Item " + i + (m_Options[i].Text != null ? ": " + m_Options[i].Text : "");
                // Rows are placed by hand, each one row height below the last, so the template
                // row's size alone sets the spacing; no scroll position is set to bring the chosen
                // row into view.
                item.transform.localPosition = start - new Vector3(0f, rowHeight * i, 0f);
                if (item.m_Text)
                {
                    item.m_Text.text = m_Options[i].Text ?? "";
                }
                _items.Add(item);
                var toggle = item.m_Toggle;
                if (toggle == null)
                {
                    continue;
                }
                toggle.Set(m_Value == i, false);
                toggle.onValueChanged.AddListener(_ => OnSelectItem(toggle));
                if (toggle.isOn)
                {
                    toggle.Select();
                }
            }
            if (_items.Count > 1)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    var toggle = _items[i].m_Toggle;
                    if (toggle == null)
                    {
                        continue;
                    }
                    toggle._explicitNavigation = true;
                    toggle._selectOnUp = i > 0 ? _items[i - 1].m_Toggle : null;
                    toggle._selectOnDown = i < _items.Count - 1 ? _items[i + 1].m_Toggle : null;
                }
            }
            if (content is RectTransform contentRect)
            {
                contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, rowHeight * _items.Count);
            }
            template.gameObject.SetActive(false);
            itemTemplate.gameObject.SetActive(false);
        }

        /// <summary>Closes the list (each row goes through DestroyItem) and gives the selection back to the dropdown.</summary>
        private void Hide()
        {
            DestroyList();
            Select();
        }

        private void DestroyList()
        {
            foreach (var item in _items)
            {
                if (item != null)
                {
                    DestroyItem(item);
                }
            }
            _items.Clear();
            if (_list != null)
            {
                Destroy(_list);
            }
            _list = null;
        }

        /// <summary>A row's toggle changed: its place after the template row is the new value, and the list closes.</summary>
        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn)
            {
                toggle.Set(true, false);
            }
            var parent = toggle.transform.parent;
            int selectedIndex = -1;
            for (int i = 1; i < parent.childCount; i++)
            {
                if (parent.GetChild(i) == toggle.transform)
                {
                    selectedIndex = i - 1;
                    break;
                }
            }
            if (selectedIndex < 0)
            {
                return;
            }
            value = selectedIndex;
            Hide();
        }
    }
}
