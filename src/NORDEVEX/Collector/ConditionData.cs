/*
 * Holds one condition's runtime record: its reward values, progress counters and unlock flags,
 * plus links to prerequisite and child records that Unity does not serialize. Serialize reduces
 * the record to a SerializedCondition carrying the condition's name, progress and unlocked flag.
 */
using System;
using NORDEVEX;
using UnityEngine;

namespace NORDEVEX.Collector
{
    [Serializable]
    public class SerializedCondition
    {
        public string conditionName;
        public string parentConditionName;
        public int progress;
        public bool unlocked;
    }

    [Serializable]
    public class ConditionData : IConditionData
    {
        public Condition condition;
        /// <summary>
        /// If there is any unlockables associated with this condition
        /// </summary>
        public UnlockableScriptableObject unlockItem;
        public int rewardMaterial1;
        public int rewardMaterial2;
        [HideInInspector] public CollectorEventHandler handlerObject;

        /// <summary>
        /// Not stored by Unity's serializer, so this and prerequisiteConditions stay null after
        /// loading until assigned at runtime; HasPrerequisite treats a null array and an empty one
        /// alike.
        /// </summary>
        [NonSerialized] public ConditionData[] childrenConditionData;
        public int progress;

        public int sessionProgress;
        public bool isDirty;
        public bool isUnlocked;
        public bool isDisabled;
        [NonSerialized] public ConditionData[] prerequisiteConditions;

        public string HandlerName
        {
            get
            {
                var result = "<NO HANDLER>";
                if (handlerObject != null)
                    result = handlerObject.ToString();
                return result;
            }
        }

        public bool HasPrerequisite => prerequisiteConditions != null && prerequisiteConditions.Length != 0;

        /// <summary>
        /// Copies only the condition name, progress and unlocked flag; condition must be non-null
        /// because its name is read.
        /// </summary>
        public SerializedCondition Serialize()
        {
            return new SerializedCondition
            {
                conditionName = condition.name,
                progress = progress,
                unlocked = isUnlocked
            };
        }

        public bool Unlocked => isUnlocked;
        public Condition Condition => condition;

        public UnlockableScriptableObject UnlockItem => unlockItem;
    }
}
