using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// A danger marker of the given radius: it fades in, stays for targetTrackDuration, fades out,
    /// and is then destroyed by the UCCleanSystem. alpha is its current opacity.
    /// </summary>
    public struct AttackIndicatorComponent : IComponentData
    {
        public enum IndicatorType
        {
            Default = 0,
            CenteredOnly = 1,
        }

        public IndicatorType indicatorType;
        public float radius;
        public float fadeInDuration;
        public float fadeOutDuration;
        public float targetTrackDuration;

        public float timer;
        public float alpha;
    }
}
