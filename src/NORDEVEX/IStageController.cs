using System;

namespace NORDEVEX
{
    /// <summary>
    /// The floor's elevator: ready once it has arrived, moved when the level starts.
    /// </summary>
    public interface IStageController
    {
        event Action OnReady;

        bool IsReady { get; }

        void SetMove();
    }
}
