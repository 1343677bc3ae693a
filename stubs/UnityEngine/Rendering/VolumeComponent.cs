// Stand-in for UnityEngine.Rendering.VolumeComponent: the base of a post-processing effect in a volume profile.
namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
    }
}
