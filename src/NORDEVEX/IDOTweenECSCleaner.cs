using DG.Tweening;

namespace NORDEVEX
{
    /// <summary>
    /// Keeps the tweens started for entities so they can all be killed when the run ends.
    /// </summary>
    public interface IDOTweenECSCleaner
    {
        void AddCleanDoTween(Tweener tweener);

        void AddCleanSequence(Sequence sequence);
    }
}
