// Stand-in for DuloGames.UI.UIToggle_OnOff: shows a toggle's state by swapping its target image between the on and off sprites.
using UnityEngine;
using UnityEngine.UI;

namespace DuloGames.UI
{
    [RequireComponent(typeof(Toggle))]
    public class UIToggle_OnOff : MonoBehaviour
    {
        [SerializeField] private Image m_Target;
        [SerializeField] private Sprite m_ActiveSprite;
        [SerializeField] private Sprite m_InactiveSprite;

        private Toggle _toggle;

        /// <summary>The toggle on this object.</summary>
        public Toggle toggle => _toggle != null ? _toggle : _toggle = GetComponent<Toggle>();

        protected virtual void OnEnable()
        {
            toggle.onValueChanged.AddListener(OnValueChanged);
            OnValueChanged(toggle.isOn);
        }

        protected virtual void OnDisable()
        {
            toggle.onValueChanged.RemoveListener(OnValueChanged);
        }

        private void OnValueChanged(bool state)
        {
            if (m_Target != null)
            {
                m_Target.sprite = state ? m_ActiveSprite : m_InactiveSprite;
            }
        }
    }
}
