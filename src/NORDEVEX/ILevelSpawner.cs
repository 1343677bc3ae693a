using System;
using System.Collections.Generic;
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// The level flow: which floor is loaded, its data, its timer and the load/start/end events.
    /// </summary>
    public interface ILevelSpawner
    {
        event Action eventStartLevel;
        event Action eventLoadLevel;
        event Action eventEndLevel;

        int CurrentLevel { get; }
        LevelData CurrentLevelData { get; }
        float ElapsedTime { get; }
        bool IsTimeLimitLevel { get; }
        float GetTimeLimit { get; }
        bool IsLevelStarted { get; }
        int TotalEnemyInLevel { get; }
        Dictionary<EnemyID, EnemyData> CurrentEnemiesDataDict { get; }
        Dictionary<EnemyID, Entity> CurrentEnemiesEntityDict { get; }

        void ClearLevel();
    }
}
