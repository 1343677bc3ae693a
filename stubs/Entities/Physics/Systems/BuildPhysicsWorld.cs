// Stand-in for Unity.Physics.Systems.BuildPhysicsWorld: the physics step's first system; with no physics simulation it does nothing.
using Unity.Entities;

namespace Unity.Physics.Systems
{
    public sealed class BuildPhysicsWorld : SystemBase
    {
        protected override void OnUpdate()
        {
        }
    }
}
