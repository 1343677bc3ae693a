using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// The buff a buff-type enemy spreads to the units within radius.
    /// </summary>
    public struct BuffDomainComponent : IComponentData
    {
        public BuffDomainType buffType;
        public float radius;
    }
}
