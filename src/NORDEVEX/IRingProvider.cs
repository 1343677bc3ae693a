namespace NORDEVEX
{
    /// <summary>
    /// A ring of anchors around the hero for blocking items.
    /// </summary>
    public interface IRingProvider
    {
        /// <summary>Rebuilds the ring with capacity anchors.</summary>
        void ConfigureRingCapacity(int capacity, bool clean = true);
    }
}
