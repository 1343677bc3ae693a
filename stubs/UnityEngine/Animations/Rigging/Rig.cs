// Stand-in for UnityEngine.Animations.Rigging.Rig: a set of constraints and how much they weigh (0 to 1).
namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        [SerializeField] private float m_Weight = 1f;

        public float weight
        {
            get => m_Weight;
            set => m_Weight = Mathf.Clamp01(value);
        }
    }
}
