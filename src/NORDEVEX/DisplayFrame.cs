using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Frame offset the unit's material shows its animation at, so units of one kind do not move
    /// in step.
    /// </summary>
    public struct DisplayFrame : IComponentData
    {
        public float Value;
    }
}
