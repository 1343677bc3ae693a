namespace NORDEVEX
{
    /// <summary>
    /// The transition layers, as the volume indexes the transition manager takes: 0 is the first
    /// post-processing volume, 1 the second.
    /// </summary>
    public static class TransitionLayerOrder
    {
        public const int Overlay = 0;
        public const int UI = 1;
    }
}
