/*
 * Reduces health by targetHealth at the start of the floor right after the item was picked up, and
 * describes the amount.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Stage/SetHealthNextFloorRoutine")]
	public class SetHealthNextFloorRoutine : ItemBehaviorRoutine
	{
        public int targetHealth;

        public override void OnLevelStart(InstancedItem sourceItem)
        {
            int currentFloor = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().CurrentLevel;
            Debug.Log($"SetHealthNextFloorRoutine currentFloor {currentFloor} item {sourceItem.ItemData} itemAcquiredAtFloor {sourceItem.AcquiredAtFloor}");
            // Acts only on that single floor. For example, an item acquired on floor 3 triggers on
            // floor 4 and not on later floors.
            if (currentFloor == sourceItem.AcquiredAtFloor + 1)
            {
                ICharacterActor characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
                characterActor.ReduceHealthPoint(targetHealth);
            }
        }

        public override string Description()
        {
            var str = TranslationUtil
                .GetTermTranslationSafe("BEHAVIOR_SetHealthNextFloor")
                .Replace("{0}", targetHealth.ToString());

            isTranslate = true;

            return str;
        }
    }
}
