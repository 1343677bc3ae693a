/*
 * Builds a quest board in the home zone and checks how it orders, locks, colours and counts
 * quests, how its detail panel follows the hovered quest, and how its category tabs split quests
 * by reward. Every quest is a Condition from Hold that is met once held gold reaches its target,
 * so DataManager.AddMaterial completes quests. The constructor registers the English texts the
 * board shows, LoadQuestBoard wires each component and opens the board, and Tab and Reopen drive
 * it before the tests read slots, texts and the completion label.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class QuestTests : EngineTest
    {
        /// <summary>
        /// Colour given to completedColor; finished quests' glow images are compared against it.
        /// </summary>
        private static readonly Color Completed = Color.green;
        private UIQuest _quests;
        private UIInforQuest _detail;
        private readonly List<UIButtonQuestCategory> _tabs = new List<UIButtonQuestCategory>();

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test. It registers
        /// English as the only language, and each text is that term's only translation.
        /// </summary>
        public QuestTests()
        {
            var terms = new LanguageSourceData();
            terms.languages.Add("English");
            foreach (var (term, text) in new[]
            {
                ("ACH_HOARDER_ACHIEVEMENT_NAME", "Hoarder"), ("ACH_HOARDER_DESCRIPTION", "Hold {0} gold"),
                ("ACH_TYCOON_ACHIEVEMENT_NAME", "Tycoon"), ("ACH_COLLECTOR_ACHIEVEMENT_NAME", "Collector"),
                ("COND_Requirement_Tile", "Requirement"), ("COND_Requirement_Complete_Quest", "Complete {0} first"),
                ("Character_Yurij_Class", "Yurij"), ("UI_Quest_Progress", "Progress"), ("UI_Quest_Complete", "Complete")
            })
            {
                terms.terms.Add(new TermData { Term = term, Languages = new[] { text } });
            }
            LocalizationManager.AddSource(terms);
        }

        /// <summary>
        /// The condition reacts to material changes and counts as met when the value is at least
        /// gold. Its name is what the tab test prints for each listed quest.
        /// </summary>
        private static Condition Hold(string name, int gold)
        {
            var condition = ScriptableObject.CreateInstance<Condition>();
            condition.name = name;
            condition.eventType = CollectorEventType.MaterialChanged;
            condition.parameters.targetValue = gold;
            condition.parameters.collectValueSatisfyComparision = true;
            condition.parameters.valueComparator = ConditionValueCompareOperator.GREATER_OR_EQUAL;
            return condition;
        }

        /// <summary>
        /// The home zone's services and the quest board, with its category tabs (All, Characters,
        /// Artifacts, General, All), a grid four slots wide and one row high, and the detail panel; the
        /// board is then opened.
        /// </summary>
        private void LoadQuestBoard(params UnlockableEntry[] entries)
        {
            // The slot prefab gets the four images its UIQuestItem uses; the tests read iconQuest,
            // iconLock and glow back through Shown and Get.
            var slot = EngineLoop.Prefab("QuestItem");
            slot.AddComponent<RectTransform>();
            var item = slot.AddComponent<UIQuestItem>();
            foreach (var part in new[] { "iconQuest", "iconLock", "hover", "glow" })
            {
                Set(item, part, UI<Image>(part, slot.transform));
            }
            // A finished quest's glow takes completedColor and an open one normalColor, which the
            // first test compares.
            Set(item, "completedColor", Completed);
            Set(item, "normalColor", Color.white);
            // One row of the detail panel's progress list, with its label, value text, bar and
            // fill.
            var row = EngineLoop.Prefab("ProgressQuest");
            row.AddComponent<RectTransform>();
            var progress = row.AddComponent<UIProgressQuest>();
            Set(progress, "progressQuestText", UI<TextMeshProUGUI>("Text", row.transform));
            Set(progress, "progressQuestValue", UI<TextMeshProUGUI>("Value", row.transform));
            Set(progress, "imageProgress", UI<RectTransform>("Bar", row.transform).gameObject);
            Set(progress, "fillProgressQuest", UI<Image>("Fill", row.transform));
            Set(progress, "_layoutElement", row.AddComponent<LayoutElement>());

            // The quest entries given to LoadQuestBoard are passed on with the home zone, and the
            // callback adds the board's objects to it.
            DifficultyTests.LoadHomeZone(_ =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>().enabled = false; // the floors' events the collector listens to

                var board = new GameObject("Quest", typeof(RectTransform));
                _quests = board.AddComponent<UIQuest>();
                board.AddComponent<UIScrollBarController>();
                var controller = board.AddComponent<UIQuestController>();
                var root = UI<RectTransform>("Root", board.transform);
                Set(_quests, "_rootTransform", root);
                Set(_quests, "canvasGroup", board.AddComponent<CanvasGroup>());
                Set(_quests, "questItemPrefab", item);
                var container = UI<RectTransform>("Container", root);
                Set(_quests, "container", container);
                var content = UI<GridLayoutGroup>("Content", container);
                // Cells 100 wide in a 400-wide content give four slots per row, and numberRowQuest
                // is set to 1, so the four quests of each test fit in a single row.
                content.cellSize = new Vector2(100f, 100f);
                content.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 100f);
                Set(_quests, "contentTransform", content.transform);
                Set(_quests, "scrollRect", UI<ScrollRect>("Scroll", container));
                Set(_quests, "numberRowQuest", 1);
                Set(_quests, "numberMaxRowQuest", 3);
                Set(_quests, "completionScheduleValue", UI<TextMeshProUGUI>("Completion", root));
                Set(_quests, "bgOverlay", UI<RectTransform>("Overlay", board.transform).gameObject);
                var back = UI<Button>("Back", root);
                back.gameObject.AddComponent<CustomHighlight>();
                Set(_quests, "btnBack", back);
                Set(controller, "_handlePointerBackButton", back.gameObject.AddComponent<UIHandlePointer>());

                var tabs = UI<UIListQuestCategoryTab>("Tabs", root);
                // Tabs are created in this order, but Tab finds them by Type, not by position.
                foreach (var category in new[] { UIQuestCategory.Characters, UIQuestCategory.Artifacts, UIQuestCategory.General, UIQuestCategory.All })
                {
                    var tab = UI<UIButtonQuestCategory>(category.ToString(), tabs.transform);
                    tab.gameObject.AddComponent<UIHandlePointer>();
                    Set(tab, "questCategory", category);
                    Set(tab, "_button", tab.gameObject.AddComponent<Button>());
                    Set(tab, "text", UI<TextMeshProUGUI>("Text", tab.transform));
                    Set(tab, "hover", UI<Image>("Hover", tab.transform));
                    _tabs.Add(tab);
                }
                // The list takes the tabs through their UIButtonTypeItemList base type.
                Set(tabs, "_listButton", _tabs.Cast<UIButtonTypeItemList>().ToList());
                Set(_quests, "listQuestCategoryTab", tabs);
                Set(controller, "listQuestCategoryTab", tabs);

                _detail = UI<UIInforQuest>("Detail", root);
                Set(_detail, "canvasGroup", _detail.gameObject.AddComponent<CanvasGroup>());
                Set(_detail, "nameQuest", UI<TextMeshProUGUI>("Name", _detail.transform));
                Set(_detail, "descriptionQuest", UI<TextMeshProUGUI>("Description", _detail.transform));
                var reward = UI<RectTransform>("Reward", _detail.transform);
                Set(_detail, "rewardQuest", UI<TextMeshProUGUI>("RewardText", reward));
                Set(_detail, "rectTransformRewardQuest", reward);
                Set(_detail, "uiProgressQuestPrefabs", progress);
                Set(_detail, "uiProgressQuestContain", UI<VerticalLayoutGroup>("Progress", _detail.transform).transform);
                Set(_detail, "styleManifest", ScriptableObject.CreateInstance<UITooltipStyleManifest>());
                Set(_quests, "uiInforQuest", _detail);
            }, entries: entries);
            // ShowAnimated(false) opens the board, and one frame is stepped before the tests read
            // it.
            _quests.ShowAnimated(false);
            Step();
        }

        /// <summary>
        /// Reads the text of a private TextMeshProUGUI field, found by name.
        /// </summary>
        private static string Text(Component owner, string field) => Get<TextMeshProUGUI>(owner, field).text;

        /// <summary>
        /// A slot part counts as shown when its own GameObject is active, whatever its parents'
        /// state.
        /// </summary>
        private static bool Shown(UIQuestItem slot, string part) => Get<Image>(slot, part).gameObject.activeSelf;

        /// <summary>
        /// Text of the completion label for the tab shown now.
        /// </summary>
        private string Completion => Get<TextMeshProUGUI>(_quests, "completionScheduleValue").text;

        /// <summary>
        /// Clicks the tab whose Type equals the category's integer value; Single throws if no tab
        /// or more than one tab matches.
        /// </summary>
        private void Tab(UIQuestCategory category)
        {
            _tabs.Single(t => t.Type == (int)category).ButtonTypeItemList.onClick.Invoke();
        }

        /// <summary>
        /// Hides the board, gives the hide 30 frames, then shows it again, so the board reads
        /// progress made while it was hidden.
        /// </summary>
        private void Reopen()
        {
            _quests.HideAnimated(null);
            Step(30);
            _quests.ShowAnimated(false);
        }

        [Fact]
        public void TheBoardListsOpenQuestsBeforeLockedOnesAndMarksTheCompletedOnes()
        {
            var hoarder = Hold("ACH_Hoarder", 50);
            var tycoon = Hold("ACH_Tycoon", 100);
            var collector = Hold("ACH_Collector", 200);
            var magnate = Hold("ACH_Magnate", 300);
            // Tycoon is passed first and needs hoarder done before it opens.
            LoadQuestBoard(
                new UnlockableEntry { condition = tycoon, prerequisites = new Condition[] { hoarder } },
                new UnlockableEntry { condition = hoarder },
                new UnlockableEntry { condition = collector },
                new UnlockableEntry { condition = magnate });
            Tab(UIQuestCategory.All);

            var slots = _quests.Items;
            // Open quests come first in entry order and the locked tycoon moves to the end:
            // hoarder, collector, magnate, then tycoon.
            Assert.Equal(new[] { hoarder, collector, magnate, tycoon }, slots.Select(s => s.Data.condition));
            Assert.Equal(new[] { false, false, false, true }, slots.Select(s => s.IsLock));
            Assert.Equal(new[] { false, false, false, true }, slots.Select(s => Shown(s, "iconLock")));
            Assert.Equal(new[] { true, true, true, false }, slots.Select(s => Shown(s, "iconQuest")));
            // No quest is done yet, so 0 of 4 gives 0%.
            Assert.Equal("0%", Completion);

            // 60 gold meets hoarder's 50 but none of 100, 200 or 300.
            DataManager.Instance.AddMaterial(60);
            Reopen();
            // Switching to another tab and back to All lists the quests again before the checks.
            Tab(UIQuestCategory.Characters);
            Tab(UIQuestCategory.All);

            // The first quest is done, which opens the one that waited for it.
            Assert.Equal(new[] { false, false, false, false }, slots.Select(s => s.IsLock));
            // Only slot 0, hoarder, has the completed glow; slot 1 keeps the normal colour.
            Assert.Equal(Completed, Get<Image>(slots[0], "glow").color);
            Assert.Equal(Color.white, Get<Image>(slots[1], "glow").color);
            // One quest done out of four gives 25%.
            Assert.Equal("25%", Completion);
        }
        [Fact]
        public void TheDetailOfALockedQuestNamesTheQuestToCompleteFirst()
        {
            var hoarder = Hold("ACH_Hoarder", 50);
            var tycoon = Hold("ACH_Tycoon", 100);
            // Hoarder carries a reward of 10, and tycoon waits for hoarder.
            LoadQuestBoard(
                new UnlockableEntry { condition = hoarder, rewardMaterial1 = 10 },
                new UnlockableEntry { condition = tycoon, prerequisites = new Condition[] { hoarder } },
                new UnlockableEntry { condition = Hold("ACH_Collector", 200) },
                new UnlockableEntry { condition = Hold("ACH_Magnate", 300) });
            Tab(UIQuestCategory.All);
            var controller = _quests.GetComponent<UIQuestController>();

            // Hovering the locked tycoon slot shows its requirement instead: the requirement
            // title, a "Complete … first" text with the prerequisite's name inside a colour tag,
            // and no reward row.
            controller.UpdateHoverQuestItem(_quests.OriginalItems.Single(s => s.Data.condition == tycoon));
            Step(30); // it fades in
            // After 30 frames the fade-in has reached full alpha.
            Assert.Equal(1f, Get<CanvasGroup>(_detail, "canvasGroup").alpha);
            Assert.Equal("Requirement", Text(_detail, "nameQuest"));
            Assert.StartsWith("Complete <color=#", Text(_detail, "descriptionQuest"));
            Assert.EndsWith(">Hoarder</color> first", Text(_detail, "descriptionQuest"));
            Assert.False(Get<TextMeshProUGUI>(_detail, "rewardQuest").transform.parent.gameObject.activeSelf);

            // Leaving the slot drops the panel to alpha 0 at once, with no frame stepped.
            controller.UpdateHoverQuestItem(null);
            Assert.Equal(0f, Get<CanvasGroup>(_detail, "canvasGroup").alpha);

            // Left while it still fades in, it stays hidden.
            controller.UpdateHoverQuestItem(_quests.OriginalItems.Single(s => s.Data.condition == tycoon));
            Step(3);
            controller.UpdateHoverQuestItem(null);
            Step(30);
            // Thirty more frames do not resume the interrupted fade-in.
            Assert.Equal(0f, Get<CanvasGroup>(_detail, "canvasGroup").alpha);
        }

        [Fact]
        public void TheTabsSplitTheQuestsByWhatTheyUnlockEachWithItsOwnShareDone()
        {
            // The hero reward makes the first quest a character quest; the two item rewards differ
            // only in whether their condition requires a character.
            var hero = ScriptableObject.CreateInstance<CharacterData>();
            hero.characterID = CharacterID.Yurij;
            var artifact = ScriptableObject.CreateInstance<InventoryItemData>();
            var heroArtifact = Hold("ACH_Heirloom", 100);
            // Only this condition sets requireCharacter.
            heroArtifact.parameters.requireCharacter = true;
            var feature = ScriptableObject.CreateInstance<FeatureData>();
            LoadQuestBoard(
                new UnlockableEntry { condition = Hold("ACH_Hoarder", 50), unlockReward = hero },
                new UnlockableEntry { condition = heroArtifact, unlockReward = artifact },
                new UnlockableEntry { condition = Hold("ACH_Trinket", 60), unlockReward = ScriptableObject.CreateInstance<InventoryItemData>() },
                new UnlockableEntry { condition = Hold("ACH_Feature", 300), unlockReward = feature });
            // 70 gold completes the 50 and 60 gold quests but not those needing 100 or 300.
            DataManager.Instance.AddMaterial(70);

            var shown = new List<string>();
            // Tabs are visited in an order other than their creation order, and each line records
            // the listed names followed by that tab's own percentage.
            foreach (var category in new[] { UIQuestCategory.Artifacts, UIQuestCategory.General, UIQuestCategory.All, UIQuestCategory.Characters })
            {
                Tab(category);
                // With 70 gold, Artifacts has only the unfinished Heirloom (0 of 1, 0%), General
                // has Trinket done and Feature not (1 of 2, 50%), All has 2 of 4 done (50%), and
                // Characters 1 of 1 (100%).
                shown.Add($"{category}: {string.Join(" ", _quests.Items.Select(s => s.Data.condition.name))} {Completion}");
            }

            // An item counts as an artifact only when a character must win it.
            Assert.Equal(new[]
            {
                "Artifacts: ACH_Heirloom 0%",
                "General: ACH_Trinket ACH_Feature 50%",
                "All: ACH_Hoarder ACH_Heirloom ACH_Trinket ACH_Feature 50%",
                "Characters: ACH_Hoarder 100%"
            }, shown);
        }
    }
}
