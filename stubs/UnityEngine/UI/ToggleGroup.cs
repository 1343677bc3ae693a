// Stand-in for UnityEngine.UI.ToggleGroup: at most one of its toggles is on (exactly one unless it allows switching off).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class ToggleGroup : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        protected List<Toggle> m_Toggles = new List<Toggle>();

        internal bool AllowSwitchOff => m_AllowSwitchOff;

        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        internal bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        /// <summary>Turns every other toggle of the group off.</summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (var other in m_Toggles.ToArray())
            {
                if (other != toggle)
                {
                    other.Set(false, sendCallback);
                }
            }
        }

        /// <summary>Without switch-off the first toggle is turned on when none is; when several are on, only the first stays on.</summary>
        private void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0], true);
            }
            var active = ActiveToggles().ToArray();
            for (int i = 1; i < active.Length; i++)
            {
                active[i].isOn = false;
            }
        }
    }
}
