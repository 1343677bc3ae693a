// Stand-in for UnityEngine.CanvasGroup: alpha, interactability and raycast blocking of a UI subtree.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        [field: SerializeField] public bool interactable { get; set; } = true;

        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
    }
}
