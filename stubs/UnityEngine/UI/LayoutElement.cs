// Stand-in for UnityEngine.UI.LayoutElement: the sizes a layout group gives its object (-1 for unset).
namespace UnityEngine.UI
{
    /// <summary>
    /// Setters only store the value; Unity's LayoutElement also marks the layout for rebuild when a
    /// value changes.
    /// </summary>
    public class LayoutElement : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public bool ignoreLayout
        {
            get => m_IgnoreLayout;
            set => m_IgnoreLayout = value;
        }

        public float minWidth
        {
            get => m_MinWidth;
            set => m_MinWidth = value;
        }

        public float minHeight
        {
            get => m_MinHeight;
            set => m_MinHeight = value;
        }

        public float preferredWidth
        {
            get => m_PreferredWidth;
            set => m_PreferredWidth = value;
        }

        public float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }
    }
}
