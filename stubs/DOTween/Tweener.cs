// Stand-in for DG.Tweening.Tweener: a tween of one value from its start (read when it starts) to its end.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal override void ApplyLoop(int loop, float loopPosition, bool fireCallbacks)
        {
            float p = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - loopPosition : loopPosition;
            float eased = EaseAt(duration > 0f ? p / duration : 1f);
            if (loopType == LoopType.Incremental)
            {
                eased += loop;
            }
            if (!IsTargetDestroyed())
            {
                Apply(eased);
            }
        }

        /// <summary>Sets the target to the value at eased progress <paramref name="t"/> (0 = start, 1 = end).</summary>
        internal abstract void Apply(float t);
    }
}
