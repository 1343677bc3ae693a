/*
 * Turns collector events into progress on achievement-style conditions.
 * CollectorEventHandlerFactory picks one handler per condition from the condition's parameter
 * flags. Events are then fed to UpdateProgress, whose return value says whether the stored
 * ConditionData changed. IsConditionMeet is asked afterwards, the same order
 * MultipleChildrenConditionEventHandler uses for its children, and ResetSessionData runs when a
 * floor or run starts. Handlers read and write progress, sessionProgress and unlock flags only on
 * the ConditionData passed in. The filtered handlers form a chain, each checking one item property
 * before deferring to the maximum-value logic beneath it.
 */
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX.Collector
{
    public abstract class CollectorEventHandler
    {
        /// <summary>
        /// Returns true when conditionData was changed and so needs saving; false means the event
        /// was filtered out or left progress as it was.
        /// </summary>
        public abstract bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData);
        /// <summary>
        /// Judges completion only from what earlier UpdateProgress calls stored in conditionData;
        /// no event is involved.
        /// </summary>
        public abstract bool IsConditionMeet(ConditionData conditionData);
        /// <summary>
        /// Clears per-session counters for the given reason; handlers without session state leave
        /// this empty.
        /// </summary>
        public abstract void ResetSessionData(ConditionData conditionData, ResetSessionConditionDataReason reason);
    }

    /// <summary>
    /// Ignores every event, reports no change and never reports its condition as met.
    /// </summary>
    public class BlankEventHandler : CollectorEventHandler
    {
        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            return false;
        }

        public override bool IsConditionMeet(ConditionData conditionData)
        {
            return false;
        }

        public override void ResetSessionData(ConditionData conditionData, ResetSessionConditionDataReason reason)
        {
        }
    }

    /// <summary>
    /// Adds a rarity filter on top of the weapon-tag filter: an event must match both the rarity
    /// and the tag before the maximum-value rule sees it.
    /// </summary>
    public class CollectMaximumWithWeaponTagAndTierEventHandler : CollectMaximumWithWeaponTagEventHandler
    {
        private readonly ItemRarity _requiredRarity;
        public CollectMaximumWithWeaponTagAndTierEventHandler(CollectorEventType eventType, ItemTag requiredItemTag, ItemRarity requiredRarity) : base(eventType, requiredItemTag)
        {
            _requiredRarity = requiredRarity;
        }

        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {

            // A rarity mismatch returns false without touching progress, so the event counts as no
            // change.
            if (!(collectorEvent.itemRarity == _requiredRarity))
            {
                return false;
            }

            return base.UpdateProgress(collectorEvent, conditionData);
        }
    }

    /// <summary>
    /// Tracks the best value only among events whose item tag equals the configured tag; other
    /// events are dropped unchanged.
    /// </summary>
    public class CollectMaximumWithWeaponTagEventHandler : CollectMaximumItemEventHandler
    {
        private readonly ItemTag _requiredItemTag;

        public CollectMaximumWithWeaponTagEventHandler(CollectorEventType eventType, ItemTag requiredItemTag) : base(eventType)
        {
            _requiredItemTag = requiredItemTag;
        }

        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            if (!(collectorEvent.itemTag == _requiredItemTag))
            {
                return false;
            }

            return base.UpdateProgress(collectorEvent, conditionData);
        }
    }

    /// <summary>
    /// Tracks the best value only among events carrying the configured item ID.
    /// </summary>
    public class CollectMaximumWithItemIDEventHandler : CollectMaximumItemEventHandler
    {
        private readonly ItemID _requiredItemID;

        public CollectMaximumWithItemIDEventHandler(CollectorEventType eventType, ItemID requiredItemID) : base(eventType)
        {
            _requiredItemID = requiredItemID;
        }

        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            if (!(collectorEvent.itemID == _requiredItemID))
            {
                return false;
            }

            return base.UpdateProgress(collectorEvent, conditionData);
        }
    }

    /// <summary>
    /// Keeps the best single value seen rather than a sum. A negative target flips the sense of
    /// best to the lowest value, for conditions where a smaller number wins.
    /// </summary>
    public class CollectMaximumItemEventHandler : CollectorEventHandler
    {
        private readonly CollectorEventType _eventType;

        public CollectMaximumItemEventHandler(CollectorEventType eventType)
        {
            _eventType = eventType;
        }

        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            // Example with target -5 and stored progress 0: an event of -3 lowers progress to -3
            // (not met, since -3 > -5); a later -7 lowers it to -7, which meets the target; a
            // following 2 leaves it at -7.
            bool decreaseToTarget = conditionData.condition.parameters.targetValue < 0;
            var oldProgress = conditionData.progress;
            if (decreaseToTarget)
            {
                conditionData.progress = Mathf.Min(conditionData.progress, collectorEvent.value);
            }
            else
            {
                conditionData.progress = Mathf.Max(conditionData.progress, collectorEvent.value);
            }
            // Only a real change of the kept extreme reports true, so repeating the same best
            // value causes no save.
            return conditionData.progress != oldProgress;
        }

        public override bool IsConditionMeet(ConditionData conditionData)
        {
            // Uses the same sign test as UpdateProgress, so the condition is judged in the same
            // direction it was tracked.
            if (conditionData.condition.parameters.targetValue < 0)
            {
                //Decrease to target
                return conditionData.progress <= conditionData.condition.parameters.targetValue;
            }
            else
            {
                return conditionData.progress >= conditionData.condition.parameters.targetValue;
            }
        }

        public override void ResetSessionData(ConditionData conditionData, ResetSessionConditionDataReason reason)
        {
        }
    }

    /// <summary>
    /// Keeps the latest event value and checks it against the condition's comparison operator
    /// </summary>
    public class CollectItemCountSatisfyComparisionEventHandler : CollectorEventHandler
    {
        private readonly CollectorEventType _eventType;

        public CollectItemCountSatisfyComparisionEventHandler(CollectorEventType eventType)
        {
            _eventType = eventType;
        }

        /// <summary>
        /// Overwrites progress with the latest value, so it can go down as well as up; returns true
        /// only when the value differs.
        /// </summary>
        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            var oldProgress = conditionData.progress;
            conditionData.progress = collectorEvent.value;
            return conditionData.progress != oldProgress;
        }

        public override bool IsConditionMeet(ConditionData conditionData)
        {
            var compareOperator = conditionData.condition.parameters.valueComparator;
            // An operator outside the five listed falls through to the final false, so such a
            // condition never completes.
            switch (compareOperator)
            {
                // Example with target 10: GREATER_THAN needs 11 or more, GREATER_OR_EQUAL accepts
                // 10, and EQUAL accepts only exactly 10.
                case ConditionValueCompareOperator.LESS_OR_EQUAL:
                    return conditionData.progress <= conditionData.condition.parameters.targetValue;
                case ConditionValueCompareOperator.LESS_THAN:
                    return conditionData.progress < conditionData.condition.parameters.targetValue;
                case ConditionValueCompareOperator.GREATER_OR_EQUAL:
                    return conditionData.progress >= conditionData.condition.parameters.targetValue;
                case ConditionValueCompareOperator.GREATER_THAN:
                    return conditionData.progress > conditionData.condition.parameters.targetValue;
                case ConditionValueCompareOperator.EQUAL:
                    return conditionData.progress == conditionData.condition.parameters.targetValue;
            }
            return false;
        }

        public override void ResetSessionData(ConditionData conditionData, ResetSessionConditionDataReason reason)
        {
        }
    }

    /// <summary>
    /// Sums every event value over the condition's whole life; its reset does nothing.
    /// </summary>
    public class CollectTotalItemEventHandler : CollectorEventHandler
    {
        private readonly CollectorEventType _eventType;

        public CollectTotalItemEventHandler(CollectorEventType eventType)
        {
            _eventType = eventType;
        }

        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            // Negative values are added too and lower the total; a zero value changes nothing and
            // reports false.
            conditionData.progress += collectorEvent.value;
            return collectorEvent.value != 0;
        }

        public override bool IsConditionMeet(ConditionData conditionData)
        {
            return conditionData.progress >= conditionData.condition.parameters.targetValue;
        }

        public override void ResetSessionData(ConditionData conditionData, ResetSessionConditionDataReason reason)
        {
        }
    }

    /// <summary>
    /// Sums values within the current floor or run and keeps the best session total as progress.
    /// </summary>
    public class CollectTotalItemInSingleSessionEventHandler : CollectorEventHandler
    {
        private readonly CollectorEventType _eventType;

        public CollectTotalItemInSingleSessionEventHandler(CollectorEventType eventType)
        {
            _eventType = eventType;
        }

        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            conditionData.sessionProgress += collectorEvent.value;
            // Example: a session collects 3 then 4, so sessionProgress and progress are both 7;
            // after a reset the next session's 2 leaves progress at 7, since only a session
            // passing 7 raises it.
            conditionData.progress = math.max(conditionData.progress, conditionData.sessionProgress);
            return collectorEvent.value != 0;
        }

        public override bool IsConditionMeet(ConditionData conditionData)
        {
            return conditionData.progress >= conditionData.condition.parameters.targetValue;
        }

        public override void ResetSessionData(ConditionData conditionData, ResetSessionConditionDataReason reason)
        {
            // Each flag reacts only to its own reason, so a floor-only condition keeps its session
            // sum across a new run; with both flags either reason clears it. Progress itself is
            // never cleared here.
            if (conditionData.condition.parameters.requireCompleteInSingleFloor && reason == ResetSessionConditionDataReason.NewFloor)
            {
                conditionData.sessionProgress = 0;
            }
            if (conditionData.condition.parameters.requireCompleteInSingleRun && reason == ResetSessionConditionDataReason.NewRun)
            {
                conditionData.sessionProgress = 0;
            }
        }
    }

    /// <summary>
    /// Tracks a combined condition through its children: each child has its own ConditionData and
    /// handler, and the parent counts how many children are unlocked.
    /// </summary>
    public class MultipleChildrenConditionEventHandler : CollectorEventHandler
    {
        public MultipleChildrenConditionEventHandler()
        {

        }

        public override bool UpdateProgress(CollectorEvent collectorEvent, ConditionData conditionData)
        {
            bool shouldDatabaseUpdate = false;
            foreach (var childrenConditionData in conditionData.childrenConditionData)
            {
                // Disabled children and children whose condition does not use this event type are
                // left exactly as they were.
                if (childrenConditionData.isDisabled || !childrenConditionData.condition.UsedEventTypes.Contains(collectorEvent.eventType))
                {
                    continue;
                }

                // Any single child change marks the whole parent as needing a save.
                var shouldUpdateDatabase = childrenConditionData.handlerObject.UpdateProgress(collectorEvent, childrenConditionData);
                if (shouldUpdateDatabase)
                {
                    shouldDatabaseUpdate = true;
                }

                // The unlock flag is recomputed after every relevant event, so a child that stops
                // meeting its test, such as a comparison child whose latest value moved away, is
                // locked again.
                bool isConditionMeet = childrenConditionData.handlerObject.IsConditionMeet(childrenConditionData);

                if (isConditionMeet)
                {
                    childrenConditionData.isUnlocked = true;
                }
                else
                {
                    childrenConditionData.isUnlocked = false;
                }
            }

            // Parent progress is the highest unlocked-child count seen: with three children, two
            // unlocked gives 2; if one later relocks the count falls to 1 but progress stays 2. A
            // change here alone does not alter the return value.
            conditionData.progress = Mathf.Max(conditionData.progress, conditionData.childrenConditionData.Count(childConditionData => childConditionData.isUnlocked));
            return shouldDatabaseUpdate;
        }
        public override bool IsConditionMeet(ConditionData conditionData)
        {
            // Requires every child to be unlocked, disabled ones included, using flags left by
            // UpdateProgress; an empty child list counts as met.
            return conditionData.childrenConditionData.All(childConditionData =>
             {
                 return childConditionData.isUnlocked;
             });
        }

        public override void ResetSessionData(ConditionData conditionData, ResetSessionConditionDataReason reason)
        {
            // A single-run combined condition wipes every child's progress, session sum and unlock
            // flag at a new run without asking the child handlers; the parent's own progress is
            // not touched.
            if (conditionData.condition.parameters.requireCompleteInSingleRun && reason == ResetSessionConditionDataReason.NewRun)
            {
                foreach (var childConditionData in conditionData.childrenConditionData)
                {
                    childConditionData.sessionProgress = 0;
                    childConditionData.progress = 0;
                    childConditionData.isUnlocked = false;
                }
                return;
            }
            // In every other case each child's own handler decides what the reset means.
            foreach (var childConditionData in conditionData.childrenConditionData)
            {
                childConditionData.handlerObject.ResetSessionData(childConditionData, reason);
            }
        }
    }


    /// <summary>
    /// Checks the flags in a fixed order and returns the first match, so a condition with several
    /// flags set gets only the earliest one's handler; requireItemId, for example, is ignored when
    /// requireWeaponTag is set.
    /// </summary>
    public class CollectorEventHandlerFactory
    {
        public CollectorEventHandler GetHandler(CollectorEventType eventType, Condition condition)
        {
            // Combined conditions are recognised by type before any flag is read, and eventType is
            // not passed to their handler.
            if (condition is CombinedCondition)
            {
                return new MultipleChildrenConditionEventHandler();
            }
            else
            {
                if (condition.parameters.collectValueSatisfyComparision)
                {
                    return new CollectItemCountSatisfyComparisionEventHandler(eventType);
                }
                else if (condition.parameters.requireWeaponTag)
                {
                    // requireRarity only matters inside the weapon-tag branch; without
                    // requireWeaponTag it selects nothing.
                    if (condition.parameters.requireRarity)
                    {
                        return new CollectMaximumWithWeaponTagAndTierEventHandler(eventType, condition.parameters.itemTag, condition.parameters.itemRarity);
                    }
                    else
                    {
                        return new CollectMaximumWithWeaponTagEventHandler(eventType, condition.parameters.itemTag);
                    }
                }
                else if (condition.parameters.requireItemId)
                {
                    return new CollectMaximumWithItemIDEventHandler(eventType, condition.parameters.itemID);
                }
                else if (condition.parameters.collectMaxValue)
                {
                    return new CollectMaximumItemEventHandler(eventType);
                }
                else if (condition.parameters.requireCompleteInSingleRun || condition.parameters.requireCompleteInSingleFloor)
                {
                    // Session summing applies when the run or floor flag is set and none of the
                    // flags checked above are.
                    return new CollectTotalItemInSingleSessionEventHandler(eventType);
                }
                else
                {
                    // With no flag set, values are summed over the whole lifetime.
                    return new CollectTotalItemEventHandler(eventType);
                }

            }
        }
    }
}
