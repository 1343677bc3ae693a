// Stand-in for TMPro.TMP_InputField (TextMeshPro): keeps its text and raises onValueChanged when it changes.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only stores text and raises onValueChanged; there is no typing, caret, character limit or
    /// end-of-edit event, unlike TextMeshPro.
    /// </summary>
    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private UnityEvent<string> m_OnValueChanged = new UnityEvent<string>();

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public UnityEvent<string> onValueChanged => m_OnValueChanged;
    }
}
