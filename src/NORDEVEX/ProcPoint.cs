using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A proc that a hero weapon's hit set off, dispatched to the weapon with that instance id.
    /// </summary>
    public struct ProcPoint
    {
        public int instanceID;
        public ItemGivingOnHitID itemGivingOnHitID;
        public float3 position;
    }
}
