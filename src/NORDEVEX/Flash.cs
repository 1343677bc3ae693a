using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Hit flash of a unit, 0 (none) to 1 (full), copied to its material's _Flash.
    /// </summary>
    public struct Flash : IComponentData
    {
        public float Value;
    }
}
