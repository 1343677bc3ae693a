// Stand-in for Unity.Physics.Authoring.PhysicsBodyAuthoring: the rigid body settings conversion turns into an entity's body components.
using UnityEngine;

namespace Unity.Physics.Authoring
{
    public sealed class PhysicsBodyAuthoring : MonoBehaviour
    {
        [field: SerializeField]
        public float Mass { get; set; } = 1f;

        [field: SerializeField]
        public float GravityFactor { get; set; } = 1f;
    }
}
