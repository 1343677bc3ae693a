// Stand-in for UnityEngine.AudioClip: a sound asset; holds no samples.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
