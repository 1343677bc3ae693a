using System.Collections.Generic;
using NORDEVEX.Collector;

namespace NORDEVEX
{
    /// <summary>
    /// What the player has unlocked (characters, items, features) and the entry point for the
    /// events that advance quests and achievements.
    /// </summary>
    public interface IUnlockStatusProvider
    {
        List<IConditionData> LockedConditions { get; }
        void ProcessEvent(CollectorEvent collectorEvent);
        bool HasUncompletedCondition(CollectorEventType eventType);
        /// <summary>isReward tells whether a quest reward decides the result.</summary>
        bool IsItemUnlocked(UnlockableScriptableObject item, out bool isReward);
        bool IsCharacterUnlocked(CharacterData characterData);
        bool IsFeatureUnlocked(FeatureID feature);
        bool CheckPrerequisiteUnlockCondition(IConditionData cond);
    }
}
