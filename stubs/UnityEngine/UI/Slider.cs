// Stand-in for UnityEngine.UI.Slider: keeps a value clamped to its range (whole numbers if set) and raises onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Changing the value moves no fill or handle, unlike Unity's Slider, which updates its
    /// visuals.
    /// </summary>
    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;

        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }
}
