// Stand-in for UnityEngine.UI.Scrollbar: keeps its position from 0 to 1; a scroll rect follows it.
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;

        /// <summary>Raised when the value changes; the scroll rect that uses this bar moves its content.</summary>
        internal event System.Action<float> ValueChanged;

        public float value
        {
            get => m_Value;
            set
            {
                float newValue = Mathf.Clamp01(value);
                if (m_Value == newValue)
                {
                    return;
                }
                m_Value = newValue;
                ValueChanged?.Invoke(newValue);
            }
        }
    }
}
