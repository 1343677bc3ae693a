namespace NORDEVEX
{
    /// <summary>
    /// State of a spawn indicator entity: shown, or fading out over its transitionTime before it
    /// is destroyed.
    /// </summary>
    public enum IndicatorStates
    {
        idleState = 0,
        destroyState = 1,
    }
}
