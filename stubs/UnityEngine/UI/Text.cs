// Stand-in for UnityEngine.UI.Text (the engine's legacy UI text): keeps its font size, draws nothing.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [SerializeField] private int m_FontSize = 14;

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }
    }
}
