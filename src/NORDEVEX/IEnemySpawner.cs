using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// What the elevator needs from the spawner: a no-spawn zone around it while it runs, and the
    /// enemies' normal wandering once it is done.
    /// </summary>
    public interface IEnemySpawner
    {
        void AddElevatorPosition(Vector3 position);
        void ResetWanderingBehaviourAfterElevator();
    }
}
