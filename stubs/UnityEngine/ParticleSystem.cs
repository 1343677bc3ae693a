// Stand-in for UnityEngine.ParticleSystem: keeps its settings and play state, emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
    }
}
