// Stand-in for UnityEngine.Animations.Rigging.RigBuilder: the list of rig layers of an animated character; poses nothing.
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public class RigBuilder : MonoBehaviour
    {
        [field: SerializeField] public List<RigLayer> layers { get; set; } = new List<RigLayer>();
    }
}
