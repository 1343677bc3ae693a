namespace NORDEVEX
{
    /// <summary>
    /// Health links: groups of units that share one pool of health.
    /// </summary>
    public interface ISharedLinkManager
    {
    }
}
