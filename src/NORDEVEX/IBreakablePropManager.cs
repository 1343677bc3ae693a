namespace NORDEVEX
{
    /// <summary>
    /// The broken props and chests of a floor, cleared with the map.
    /// </summary>
    public interface IBreakablePropManager
    {
        void HandleOnClearMap();
    }
}
