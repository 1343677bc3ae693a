/*
 * A ToggleGroup that reports its selected child toggle as a TypeAxis, derived from that toggle's
 * position among its siblings.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class RadioButtons : ToggleGroup
    {
        public Action<TypeAxis> OnToggleChange;

        protected override void Awake()
        {
            base.Awake();
            
            // Replaces the group's toggle list with every Toggle under this object, found at any
            // depth.
            m_Toggles = GetComponentsInChildren<Toggle>().ToList();
        }

        protected override void Start()
        {
            base.Start();
            
            foreach (var toggle in m_Toggles)
            {
                // Clears code-added listeners on each toggle so only this handler reacts.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(OnToggleValueChanged);
            }
        }

        private void OnToggleValueChanged(bool isOn)
        {
            // Turning a toggle off fires too; only the newly checked toggle emits.
            if (!isOn) return;

            EmitOnToggleChange();
        }

        public void EmitOnToggleChange()
        {
            var toggle = ActiveToggles().FirstOrDefault();
            if (toggle != null)
            {
                // The sibling index plus one is cast to TypeAxis, so the first child maps to the
                // value 1 and the second to 2.
                var index = toggle.transform.GetSiblingIndex();
                OnToggleChange?.Invoke((TypeAxis)(index + 1));
            }
        }
    }
}
