using System;

namespace NORDEVEX
{
    /// <summary>
    /// Full-screen transitions. volumeIndex picks the layer (see TransitionLayerOrder); onComplete
    /// runs when the effect has finished.
    /// </summary>
    public interface ITransitionManager
    {
        void TransitionIn(TransitionEffect effectID, int volumeIndex = TransitionLayerOrder.Overlay, Action onComplete = null);
        void TransitionOut(int volumeIndex = TransitionLayerOrder.Overlay, Action onComplete = null);
    }
}
