// Stand-in for UnityEngine.UI.LayoutGroup: the base of the layout groups: padding and child alignment.
namespace UnityEngine.UI
{
    public class LayoutGroup : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public TextAnchor childAlignment
        {
            get => m_ChildAlignment;
            set => m_ChildAlignment = value;
        }
    }
}
