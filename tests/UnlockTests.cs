/*
 * Checks the unlock flow end to end. Conditions go into the main condition manifest, a game scene
 * is built, and game events such as material gains and kill counts are fed through the game's
 * managers while the unlock status provider is queried. LoadGame must run before any event,
 * because it installs the conditions, clears the static pop-up queue and finds the game manager
 * and pop-up. Total builds a condition met by summed event counts reaching a target, and
 * Comparison turns one into an at-least check on the collected value.
 */
using System.Collections.Generic;
using System.Reflection;
using GameStart;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UnlockTests : EngineTest
    {
        private TAGameManager _game;
        private UICompletedAchievement _popup;

        /// <summary>
        /// Resolved from the shared container on every access.
        /// </summary>
        private static IUnlockStatusProvider Unlocks => CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();

        [Fact]
        public void MeetingAConditionUnlocksItsRewardAndReportsTheAchievementOnce()
        {
            var hero = ScriptableObject.CreateInstance<CharacterData>();
            hero.characterID = CharacterID.Yurij;
            // Material 20 and then 40 brings the value to 60, which meets the at-least-50
            // comparison only on the second gain.
            var collector = Comparison("ACH_Collector", CollectorEventType.MaterialChanged, 50);
            var terms = new LanguageSourceData();
            terms.languages.Add("English");
            terms.terms.Add(new TermData { Term = "ACH_COLLECTOR_ACHIEVEMENT_NAME", Languages = new[] { "Collector" } });
            LocalizationManager.AddSource(terms);
            // The unlock gives the hero and 3 of material2, and the pop-up name comes from the
            // ACH_COLLECTOR term added above.
            LoadGame(new UnlockableEntry { condition = collector, unlockReward = hero, rewardMaterial2 = 3 });
            int reported = 0;
            CollectorManager.Instance.OnShowCompletedAchievement += _ => reported++;

            DataManager.Instance.AddMaterial(20);
            Assert.False(Unlocks.IsCharacterUnlocked(hero));
            Assert.False(Unlocks.IsItemUnlocked(hero, out _));
            Assert.Equal(0, reported);

            DataManager.Instance.AddMaterial(40);
            Assert.True(Unlocks.IsItemUnlocked(hero, out bool isReward));
            Assert.True(isReward);
            Assert.True(Unlocks.IsCharacterUnlocked(hero));
            Assert.Empty(Unlocks.LockedConditions);
            Assert.Equal(1, reported);
            Assert.True(_popup.gameObject.activeSelf);
            Assert.Equal("Collector", Get<TextMeshProUGUI>(_popup, "nameQuest").text);
            Assert.Equal(3, DataManager.Instance.GlobalGameData.material2);

            // A further gain after the unlock neither reports again nor pays the material2 a
            // second time.
            DataManager.Instance.AddMaterial(10);
            Assert.Equal(1, reported);
            Assert.Equal(3, DataManager.Instance.GlobalGameData.material2);

            // The unlock survives a Reload.
            CollectorManager.Instance.Reload();
            Assert.True(Unlocks.IsCharacterUnlocked(hero));
        }

        [Fact]
        public void CombinedConditionUnlocksOnlyOnceAllItsPartsAreMet()
        {
            var feature = ScriptableObject.CreateInstance<FeatureData>();
            feature.featureID = FeatureID.TemporaryPosition;
            var veteran = ScriptableObject.CreateInstance<CombinedCondition>();
            veteran.name = "ACH_Veteran";
            veteran.childrenConditions = new[]
            {
                Total("Hunter", CollectorEventType.KillCount, 10),
                Comparison("Hoarder", CollectorEventType.MaterialChanged, 50)
            };
            LoadGame(new UnlockableEntry { condition = veteran, unlockReward = feature });

            // Kills add up, 4 + 6 reaching the target 10, yet the feature stays locked until the
            // material part is met too.
            _game.IncreaseKillCount(4);
            _game.IncreaseKillCount(6);
            Assert.False(Unlocks.IsFeatureUnlocked(FeatureID.TemporaryPosition));

            DataManager.Instance.AddMaterial(50);
            Assert.True(Unlocks.IsFeatureUnlocked(FeatureID.TemporaryPosition));
            Assert.True(Unlocks.IsItemUnlocked(feature, out _));
        }

        [Fact]
        public void ConditionCountsNoEventBeforeItsPrerequisiteIsUnlocked()
        {
            var item = ScriptableObject.CreateInstance<InventoryItemData>();
            var hoarder = Comparison("ACH_Hoarder", CollectorEventType.MaterialChanged, 50);
            var butcher = Total("ACH_Butcher", CollectorEventType.KillCount, 5);
            LoadGame(
                new UnlockableEntry { condition = hoarder },
                new UnlockableEntry { condition = butcher, unlockReward = item, prerequisites = new Condition[] { hoarder } });
            // The locked entry for butcher, fetched before anything unlocks.
            var butcherData = Unlocks.LockedConditions.Find(x => x.Condition == butcher);

            // These 5 kills come before hoarder unlocks and are not counted, so 5 new kills are
            // still needed afterwards.
            _game.IncreaseKillCount(5);
            Assert.False(Unlocks.IsItemUnlocked(item, out _));
            Assert.False(Unlocks.CheckPrerequisiteUnlockCondition(butcherData));

            DataManager.Instance.AddMaterial(50);
            Assert.True(Unlocks.CheckPrerequisiteUnlockCondition(butcherData));
            Assert.False(Unlocks.IsItemUnlocked(item, out _));

            _game.IncreaseKillCount(5);
            Assert.True(Unlocks.IsItemUnlocked(item, out _));
        }

        private static Condition Comparison(string name, CollectorEventType eventType, int atLeast)
        {
            var condition = Total(name, eventType, atLeast);
            // Setting the flag and GREATER_OR_EQUAL turns a Total into a comparison: it is met
            // when the collected value is at least the target.
            condition.parameters.collectValueSatisfyComparision = true;
            condition.parameters.valueComparator = ConditionValueCompareOperator.GREATER_OR_EQUAL;
            return condition;
        }

        internal static Condition Total(string name, CollectorEventType eventType, int target)
        {
            var condition = ScriptableObject.CreateInstance<Condition>();
            condition.name = name;
            condition.eventType = eventType;
            condition.parameters.targetValue = target;
            return condition;
        }

        /// <summary>The start's game scene with the conditions of <paramref name="entries"/>.</summary>
        private void LoadGame(params UnlockableEntry[] entries)
        {
            var data = GameData.Register();
            // The manifest's list is replaced by only these entries.
            Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN").list = new List<UnlockableEntry>(entries);
            // The pop-up queue is static, kept across scenes: a freshly started game has it empty.
            typeof(CompletedAchievementManager).GetField("displayQueue", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Queue<ConditionData>());
            // The scene is built after the queue reset, so it starts with no pending pop-ups.
            EngineLoop.Load(() => GameScene.Build(data));
            _game = Object.FindObjectOfType<TAGameManager>();
            Step();
            // Passing true finds the pop-up while it is inactive, because it stays hidden until an
            // achievement shows.
            _popup = Object.FindObjectOfType<UICompletedAchievement>(true);
        }
    }
}
