// Stand-in for UnityEngine.UI.Graphic: the base of the UI's drawn elements; keeps its colour and material, draws nothing.
namespace UnityEngine.UI
{
    public class Graphic : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        private readonly VertexHelper _mesh = new VertexHelper();

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Rebuilds the element's mesh now (the engine does it at the next canvas update); it is not drawn.</summary>
        public virtual void SetAllDirty()
        {
            try
            {
                OnPopulateMesh(_mesh);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Fills the mesh: by default one quad over the rectangle in the element's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (rectTransform == null)
            {
                return;
            }
            var r = rectTransform.rect;
            var vertex = UIVertex.simpleVert;
            vertex.color = color;
            vertex.position = new Vector3(r.x, r.y);
            vh.AddVert(vertex);
            vertex.position = new Vector3(r.x, r.y + r.height);
            vh.AddVert(vertex);
            vertex.position = new Vector3(r.x + r.width, r.y + r.height);
            vh.AddVert(vertex);
            vertex.position = new Vector3(r.x + r.width, r.y);
            vh.AddVert(vertex);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }
}
