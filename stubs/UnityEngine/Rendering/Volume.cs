// Stand-in for UnityEngine.Rendering.Volume: holds the post-processing profile of its area; applies nothing.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [field: SerializeField] public VolumeProfile profile { get; set; }
    }
}
