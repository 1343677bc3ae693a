// Stand-in for UnityEngine.Rendering.VolumeProfile: the post-processing effects (volume components) of a volume.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Finds the profile's effect of exactly type <typeparamref name="T"/>.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
            {
                if (c != null && c.GetType() == typeof(T))
                {
                    component = (T)c;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }
}
