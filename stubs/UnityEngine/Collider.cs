// Stand-in for UnityEngine.Collider: keeps its settings; there is no physics world.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        [field: SerializeField] public bool isTrigger { get; set; }
    }
}
