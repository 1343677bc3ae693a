using NORDEVEX;
using NORDEVEX.Collector;
using UnityEngine;

namespace GameStart
{
    /// <summary>
    /// The data of the start area's stations: the monolith's quests and the armory's locked items.
    /// </summary>
    public partial class GameData
    {
        private void RegisterStations(ConditionManifest conditions)
        {
            RegisterQuests(conditions);
            RegisterArmory();
        }

        /// <summary>
        /// Two quests on the material held, each won with a class and materials (so both are on the
        /// quest screen's Characters tab): Hoarder (200), which also unlocks the statue, and Tycoon
        /// (1000), open once Hoarder is done.
        /// </summary>
        private void RegisterQuests(ConditionManifest manifest)
        {
            var hoarder = Quest("ACH_Hoarder", "Hoarder", 200);
            var tycoon = Quest("ACH_Tycoon", "Tycoon", 1000);
            manifest.list.Add(new UnlockableEntry { condition = hoarder, unlockReward = characterManifest.archetypes[0].aspects[1], rewardMaterial1 = 50 });
            manifest.list.Add(new UnlockableEntry
            {
                condition = tycoon, unlockReward = characterManifest.archetypes[1].aspects[0], rewardMaterial2 = 1, prerequisites = new[] { hoarder }
            });
            manifest.conditionUnlockStatue = hoarder;
        }

        /// <summary>A quest done when the material held reaches target.</summary>
        private static Condition Quest(string name, string title, int target)
        {
            var quest = Named(New<Condition>(), name);
            quest.eventType = CollectorEventType.MaterialChanged;
            quest.parameters.targetValue = target;
            quest.parameters.collectValueSatisfyComparision = true;
            quest.parameters.valueComparator = ConditionValueCompareOperator.GREATER_OR_EQUAL;
            quest.achievementName = title;
            quest.description = "Hold {0} materials";
            return quest;
        }

        /// <summary>The items locked in the armory.</summary>
        public const ItemID Anvil = (ItemID)201;
        public const ItemID Lantern = (ItemID)202;

        /// <summary>
        /// Two items locked in the armory, bought with materials: a dear one (100 and 1 of the
        /// second material) and a cheap one (30). Each fills the armory's three by two grid, so
        /// each has its page, the last one first.
        /// </summary>
        private void RegisterArmory()
        {
            var armory = gameConfig.ArmoryManifest;
            foreach (var (id, name, material1, material2) in new[] { (Anvil, "Anvil", 100, 1), (Lantern, "Lantern", 30, 0) })
            {
                var item = Named(New<InventoryItemData>(), name);
                item.itemName = item.name;
                item.width = 3;
                item.height = 2;
                item.Set("itemID", id);
                item.gridPrefab = Prefab(item.name);
                var origin = Mesh("Model", item.gridPrefab.transform).transform;
                GameScenes.AddTo<GridItemController>(item.gridPrefab).Set("originTransform", origin);
                itemManifest.items.Add(item);
                armory.lockItems.Add(new ArmoryRoomItemData { itemID = id, requirement = new Requirement { material1 = material1, material2 = material2 } });
            }
        }
    }
}
