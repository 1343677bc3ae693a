// Stand-in for UnityEngine.UI.Image: a UI image; keeps its sprite, type and fill, draws nothing.
namespace UnityEngine.UI
{
    public class Image : Graphic, ILayoutSize
    {
        public enum Type
        {
            Simple = 0,
            Filled = 3
        }

        public enum FillMethod
        {
            Radial90 = 2,
            Radial360 = 4
        }

        public enum Origin90
        {
            BottomRight = 3
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public FillMethod fillMethod
        {
            get => m_FillMethod;
            set => m_FillMethod = value;
        }

        public int fillOrigin
        {
            get => m_FillOrigin;
            set => m_FillOrigin = value;
        }

        /// <summary>How much of a filled image shows, from 0 to 1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>The sprite's width in pixels (0 without a sprite).</summary>
        public float preferredWidth => m_Sprite == null ? 0f : m_Sprite.rect.width;

        float ILayoutSize.GetPreferredSize(int axis) => m_Sprite == null ? 0f : (axis == 0 ? m_Sprite.rect.width : m_Sprite.rect.height);
    }
}
