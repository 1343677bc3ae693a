using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A request an ability sends to the game side. Summon: amount enemies of kind entityID around
    /// position (scattered within value.y, or stacked value.y ahead of rotation when
    /// isRotationLock), living duration seconds (0 for ever), with speed modifier value.z and
    /// health modifier value.w; hasIndicator shows their spawn markers.
    /// </summary>
    public struct AbilityCommand
    {
        public enum AbilityCommandID
        {
            None = 0,
            Summon = 1,
        }

        public AbilityCommandID commandType;
        public int entityID;
        public int amount;
        public float3 position;
        public quaternion rotation;
        public bool isRotationLock;
        public float duration;
        public float4 value;
        public bool hasIndicator;
    }
}
