// Stand-in for TMPro.TMP_Text (TextMeshPro): a text; keeps its string, font, size and spacing, draws nothing.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic, ILayoutSize
    {
        private static readonly Regex Tags = new Regex("<[^>]*>");

        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private float m_lineSpacing;

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public float lineSpacing
        {
            get => m_lineSpacing;
            set => m_lineSpacing = value;
        }

        /// <summary>
        /// The width the text needs, measured without font metrics: each character advances half the font size,
        /// the widest line counts and rich-text tags take no room.
        /// </summary>
        public float preferredWidth
        {
            get
            {
                int widest = 0;
                foreach (var line in Lines())
                {
                    widest = Mathf.Max(widest, line.Length);
                }
                return widest * m_fontSize * 0.5f;
            }
        }

        /// <summary>One font size per line, plus the line spacing (in hundredths of the font size) between lines.</summary>
        float ILayoutSize.GetPreferredSize(int axis)
        {
            if (axis == 0)
            {
                return preferredWidth;
            }
            int lines = string.IsNullOrEmpty(m_text) ? 0 : Lines().Length;
            return lines == 0 ? 0f : lines * m_fontSize + (lines - 1) * m_fontSize * m_lineSpacing / 100f;
        }

        private string[] Lines() => Tags.Replace(m_text, "").Split('\n');
    }
}
