// Stand-in for UnityEngine.Mesh: geometry data, kept as set.
namespace UnityEngine
{
    public class Mesh : Object
    {
        [SerializeField] private Bounds _bounds;

        public Bounds bounds
        {
            get => _bounds;
            set => _bounds = value;
        }
    }
}
