// Stand-in for UnityEngine.UI.GridLayoutGroup: keeps its cell size and spacing.
namespace UnityEngine.UI
{
    /// <summary>
    /// Declares no layout of its own, unlike Unity's, which places its children in grid cells.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }

        public Vector2 spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }
    }
}
