/*
 * Drives the armory room end to end in the engine. Each test builds a small catalogue of items
 * (never locked, priced, or given by a quest), starts the game with some materials, walks the hero
 * into the armory and opens the shop. It then clicks items and presses the unlock button through
 * the same messages the engine would send. The catalogue lists are per-test state that StartGame
 * reads, so Catalogue and QuestReward must come before StartGame. Assertions read the placed grid
 * items, the lock material, the materials, the unlock flags and the paging.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameStart;
using I2.Loc;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameStart.GameScenes;

namespace Game.Tests
{
    public class ArmoryTests : EngineTest
    {
        /// <summary>
        /// Catalogued without a requirement, so it never enters the armory's lock list; the tests
        /// expect it only in the unlocked view.
        /// </summary>
        private const ItemID Free = ItemID.RandomMainWeapon;

        /// <summary>
        /// The lock entries StartGame copies into the armory manifest, one for each item catalogued
        /// with a requirement.
        /// </summary>
        private readonly List<ArmoryRoomItemData> _lockItems = new List<ArmoryRoomItemData>();
        /// <summary>
        /// Every catalogued id in the order added; StartGame builds one inventory item for each.
        /// </summary>
        private readonly List<ItemID> _items = new List<ItemID>();
        /// <summary>
        /// One tag shared by every built item, so conditions that count tagged items can see all of
        /// them.
        /// </summary>
        private readonly ItemTag _tag = ScriptableObject.CreateInstance<ItemTag>();
        /// <summary>
        /// Quest conditions by item id; StartGame adds each to the main condition manifest with
        /// that item as its reward.
        /// </summary>
        private readonly Dictionary<ItemID, Condition> _quests = new Dictionary<ItemID, Condition>();
        /// <summary>
        /// This field and the five after it are looked up again on each StartGame, because a second
        /// start builds the scene anew.
        /// </summary>
        private UIArmoryRoomManagementScreen _screen;
        private ArmoryShopGrid _grid;
        private UIPage _page;
        private RectTransform _requirement;
        private TextMeshProUGUI _hudMaterial1;
        private TextMeshProUGUI _price1;

        private static DataManager Data => DataManager.Instance;
        private ArmoryItemRoundButton Round => _screen.ArmoryItemRoundButton;
        /// <summary>
        /// Sorted by enum value, so assertions compare the set of placed items whatever cells they
        /// landed in.
        /// </summary>
        private IEnumerable<ItemID> Shown => _grid.CurrentArmoryGridItem.Select(p => p.ItemData.ItemID).OrderBy(id => id);

        /// <summary>An item of the catalogue; locked in the armory, at a price and on a condition, when a requirement is given.</summary>
        private void Catalogue(ItemID id, Requirement requirement = null)
        {
            _items.Add(id);
            if (requirement != null)
            {
                _lockItems.Add(new ArmoryRoomItemData { itemID = id, requirement = requirement });
            }
        }

        /// <summary>
        /// The condition defaults to NoUnlock, so unless one is given, only the two material costs
        /// gate the purchase.
        /// </summary>
        private static Requirement Price(int material1, int material2 = 0, ConditionUnlock condition = ConditionUnlock.NoUnlock, int number = 0, ItemTag tag = null, string message = null)
        {
            return new Requirement
            {
                material1 = material1,
                material2 = material2,
                conditionUnlockItem = new ConditionUnlockItem { conditionUnlock = condition, number = number, itemTag = tag, description = message }
            };
        }

        /// <summary>An item of the catalogue that a quest gives: holding at least 50 of the first material.</summary>
        private void QuestReward(ItemID id)
        {
            var hoarder = UnlockTests.Total("ACH_Hoarder", CollectorEventType.MaterialChanged, 50);
            // With these two settings the collected value is compared with 50 by greater-or-equal,
            // so reaching exactly 50 completes it: the quest test goes from 20 to 50.
            hoarder.parameters.collectValueSatisfyComparision = true;
            hoarder.parameters.valueComparator = ConditionValueCompareOperator.GREATER_OR_EQUAL;
            _quests[id] = hoarder;
            Catalogue(id);
        }

        /// <summary>
        /// The game started (the start's game scene, its armory grid <paramref name="width"/> by
        /// <paramref name="height"/>), the player in the start area with a character and the materials
        /// given. A second call is a new start of the game, reading what the first saved.
        /// </summary>
        private void StartGame(int width = 3, int height = 2, int material1 = 0, int material2 = 0)
        {
            // The catalogue below replaces the start's items, so the armory lists only what this
            // test set up.
            var data = GameData.Register();
            // The armory lists the items of the catalogue below, not the start's run items and locked items.
            data.itemManifest.items.Clear();
            // Clearing before AddRange keeps the start's own lock entries from mixing with the
            // test's.
            data.gameConfig.ArmoryManifest.lockItems.Clear();
            data.gameConfig.ArmoryManifest.lockItems.AddRange(_lockItems);
            foreach (var id in _items)
            {
                var item = CharacterStatTests.Item<InventoryItemData>();
                Set(item, "itemID", id);
                item.name = item.itemName = id.ToString();
                item.tags.Add(_tag);
                // A model under the grid prefab; WearsLock reads the first MeshRenderer under the
                // placed item.
                GameData.Mesh("Model", item.gridPrefab.transform);
                data.itemManifest.items.Add(item);
                if (_quests.TryGetValue(id, out var quest))
                {
                    // The reward is this built item, so meeting the quest unlocks exactly the
                    // catalogued id.
                    Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN").list.Add(new UnlockableEntry { condition = quest, unlockReward = item });
                }
            }
            // The one localized term the armory needs: the unlocked count formats as "Unlocked
            // {0}", which the first test reads as "Unlocked 2".
            var terms = new LanguageSourceData();
            terms.languages.Add("English");
            terms.terms.Add(new TermData { Term = "UI_Armory_Room_List_Item_UnLock", Languages = new[] { "Unlocked {0}" } });
            LocalizationManager.AddSource(terms);

            EngineLoop.Load(() =>
            {
                GameScene.Build(data);
                // Done inside the load callback so the grid's size is already set when the screen
                // and its fields are looked up below.
                Object.FindObjectOfType<ArmoryShopGrid>().Set("gridWidth", width).Set("gridHeight", height);
            });
            // The true argument finds the screen while it is still hidden.
            _screen = Object.FindObjectOfType<UIArmoryRoomManagementScreen>(true);
            _grid = Object.FindObjectOfType<ArmoryShopGrid>();
            _page = Get<UIPage>(_screen, "_page");
            _requirement = Get<RectTransform>(Get<UIArmoryItemInfo>(_screen, "uiArmoryItemInfo"), "requirementUnlock");
            _hudMaterial1 = Get<TextMeshProUGUI>(Object.FindObjectOfType<UIMetaCurrency>(), "txtMetaCurrency1");
            _price1 = Get<TextMeshProUGUI>(Round, "metaCurrency1");
            Step();
            // Skipped when both are 0, so a second start with the defaults keeps whatever
            // materials were saved; the first test expects (20, 3) after restarting.
            if (material1 + material2 > 0)
            {
                Data.AddMaterial(material1, material2);
            }
            Object.FindObjectOfType<MainMenuManager>().StartGame();
            // Thirty frames let the start's scene settle before a character is chosen.
            Step(30);
            // The character picked in the start area, as its character select does.
            Data.SelectedCharacter = data.character;
            TAGameManager.Instance.ReloadCharacter(true);
            Step();
        }

        private static ArmoryRoomController GateInto(bool into)
        {
            // Single throws unless exactly one gate, inactive ones included, has its
            // controlEnterRoom flag equal to into.
            return Object.FindObjectsOfType<ArmoryRoomController>(true).Single(gate => Get<bool>(gate, "controlEnterRoom") == into);
        }

        /// <summary>The hero walks into the gate: the engine sends OnTriggerEnter to the gate's trigger.</summary>
        private static void WalkThrough(ArmoryRoomController gate)
        {
            // The collider argument is null; the gate reacts to the message itself, then sixty
            // frames let the walk into the room finish.
            typeof(ArmoryRoomController).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gate, new object[] { null });
            Step(60);
        }

        /// <summary>The hero goes through the armory's gate, then up to its table, whose prompt opens the shop.</summary>
        private static void OpenArmory()
        {
            WalkThrough(GateInto(true));
            // The event the table's prompt raises; two frames let the shop screen open.
            MMGameEvent.Trigger("ViewArmory");
            Step(2);
        }

        /// <summary>
        /// Throws if the item is not placed on the current page, so a call on a hidden item fails
        /// the test.
        /// </summary>
        private ArmoryPlaceItem OnGrid(ItemID id) => _grid.CurrentArmoryGridItem.Single(p => p.ItemData.ItemID == id);

        /// <summary>The pointer over the item on the table: the engine sends the mouse message to its model.</summary>
        private void Mouse(ItemID id, string message)
        {
            var model = OnGrid(id).GetComponentInChildren<ArmoryGridItemController>();
            // The message is a non-public method taking no arguments, looked up by name on the
            // model's controller.
            typeof(ArmoryGridItemController).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, null);
        }

        /// <summary>The player points at the item and clicks it, which pins its tooltip and shows its preview.</summary>
        private void Click(ItemID id)
        {
            Mouse(id, "OnMouseEnter");
            Mouse(id, "OnMouseDown");
            Step(30);
        }

        /// <summary>The player presses the unlock button under the tooltip.</summary>
        private void PressUnlock()
        {
            // Invoking onClick directly skips the Button's interactable check in OnPointerClick,
            // so a press always reaches the armory's own refusal logic.
            Round.Button.onClick.Invoke();
            Step(90);
        }

        /// <summary>The item's model on the table wears the lock material.</summary>
        private bool WearsLock(ItemID id)
        {
            var item = OnGrid(id);
            // A reference comparison with the item's lock material; any other material counts as
            // unlocked.
            return item.GetComponentInChildren<MeshRenderer>().sharedMaterial == item.ArmoryShopItemData.lockMaterial;
        }

        [Fact]
        public void AnItemBoughtWithEnoughMaterialIsUnlockedPaidForSavedAndThenShownAmongTheUnlocked()
        {
            // Material 50 and 5 against a 30 and 2 price leaves 20 and 3; ItemNil at 100 stays out
            // of reach.
            Catalogue(Free);
            Catalogue(ItemID.WarriDumb, Price(30, 2));
            Catalogue(ItemID.ItemNil, Price(100));
            StartGame(material1: 50, material2: 5);
            OpenArmory();

            Assert.True(_screen.gameObject.activeSelf);
            // The locked view holds only items with lock entries, so Free is absent.
            Assert.Equal(new[] { ItemID.ItemNil, ItemID.WarriDumb }, Shown);
            Assert.All(_grid.CurrentArmoryGridItem, item => Assert.False(_grid.Grid[item.GridOrigin].IsItemUnlocked));
            Click(ItemID.WarriDumb);
            Assert.True(Round.gameObject.activeInHierarchy);
            Assert.Equal("30", _price1.text);
            PressUnlock();

            Assert.True(Data.IsItemUnlocked(ItemID.WarriDumb));
            Assert.Equal((20, 3), (Data.GlobalGameData.material1, Data.GlobalGameData.material2));
            Assert.Equal("20", _hudMaterial1.text);
            // The bought item leaves the locked view at once, and the unlock button's panel hides.
            Assert.Equal(new[] { ItemID.ItemNil }, Shown);
            Assert.False(Round.gameObject.activeSelf);

            // The table's back button closes the shop; back at the table, the unlocked list holds it
            // beside the item never locked.
            Get<Button>(Object.FindObjectOfType<ViewArmoryController>(), "btnBack").onClick.Invoke();
            Step(2);
            Assert.False(_screen.gameObject.activeSelf);
            MMGameEvent.Trigger("ViewArmory");
            Step(2);
            Assert.Equal(new[] { ItemID.ItemNil }, Shown);
            Get<Button>(_screen, "showItemUnlockedButton").onClick.Invoke();
            Step();
            // The unlocked view shows the bought item beside Free, which was never locked, hence
            // the count of 2.
            Assert.Equal(new[] { ItemID.WarriDumb, Free }, Shown);
            Assert.All(_grid.CurrentArmoryGridItem, item => Assert.True(_grid.Grid[item.GridOrigin].IsItemUnlocked));
            Assert.Equal("Unlocked 2", Get<TextMeshProUGUI>(_screen, "currentNumberItemUnlocked").text);

            // The next start of the game reads it back from the save.
            EngineLoop.Reset();
            StartGame();
            Assert.True(Data.IsItemUnlocked(ItemID.WarriDumb));
            Assert.False(Data.IsItemUnlocked(ItemID.ItemNil));
            Assert.Equal((20, 3), (Data.GlobalGameData.material1, Data.GlobalGameData.material2));
            OpenArmory();
            Assert.Equal(new[] { ItemID.ItemNil }, Shown);
        }
    
        [Fact]
        public void AQuestsRewardIsShownLockedWithNoPriceToPayUntilTheQuestGivesIt()
        {
            Catalogue(Free);
            // Locked through the quest only, with no lock entry and so no price.
            QuestReward(ItemID.TimeToTakeRest);
            StartGame(material1: 20, material2: 5);
            OpenArmory();

            Assert.Equal(new[] { ItemID.TimeToTakeRest }, Shown);
            Assert.True(WearsLock(ItemID.TimeToTakeRest));
            Click(ItemID.TimeToTakeRest);
            // Clicking a quest reward shows no unlock button, since there is nothing to pay.
            Assert.False(Round.gameObject.activeSelf);
            Get<Button>(_screen, "showItemUnlockedButton").onClick.Invoke();
            Step();
            Assert.Equal(new[] { Free }, Shown);

            // Holding 50 completes the quest.
            Data.AddMaterial(30);
            Get<Button>(Object.FindObjectOfType<ViewArmoryController>(), "btnBack").onClick.Invoke();
            Step(2);
            MMGameEvent.Trigger("ViewArmory");
            Step(2);
            Assert.Equal(new[] { ItemID.TimeToTakeRest, Free }, Shown);
            Assert.False(WearsLock(ItemID.TimeToTakeRest));
            Assert.Equal((50, 5), (Data.GlobalGameData.material1, Data.GlobalGameData.material2));
        }

        /// <summary>
        /// Each case is short by one: 29 of 30 for the first material, 1 of 2 for the second.
        /// </summary>
        [Theory]
        [InlineData(29, 2)]
        [InlineData(30, 1)]
        public void APurchaseShortOfEitherMaterialIsRefusedAndTakesNothing(int material1, int material2)
        {
            Catalogue(ItemID.WarriDumb, Price(30, 2));
            StartGame(material1: material1, material2: material2);
            OpenArmory();

            Assert.True(WearsLock(ItemID.WarriDumb));
            Click(ItemID.WarriDumb);
            PressUnlock();

            Assert.False(Data.IsItemUnlocked(ItemID.WarriDumb));
            Assert.Equal((material1, material2), (Data.GlobalGameData.material1, Data.GlobalGameData.material2));
            Assert.Equal(new[] { ItemID.WarriDumb }, Shown);
            // A refused press leaves the button shown, so the same press can be tried again.
            Assert.True(Round.gameObject.activeInHierarchy);

            // Once the material is there, the item shows its own look and the same button buys it.
            Data.AddMaterial(30 - material1, 2 - material2);
            // The lock material goes as soon as the price is affordable, without clicking the item
            // again.
            Assert.False(WearsLock(ItemID.WarriDumb));
            PressUnlock();
            Assert.True(Data.IsItemUnlocked(ItemID.WarriDumb));
            Assert.Equal((0, 0), (Data.GlobalGameData.material1, Data.GlobalGameData.material2));
        }

        /// <summary>
        /// Items A and B carry the condition; the item never locked and the one bought between them
        /// (all share a tag) are what the counts can see.
        /// </summary>
        [Theory]
        [InlineData(ConditionUnlock.UnlockItemRequire, 2, true)]
        [InlineData(ConditionUnlock.UnlockItemRequireWithTag, 1, true)]
        [InlineData(ConditionUnlock.ImportUnlockCondition, 0, false)]
        [InlineData(ConditionUnlock.CustomMessage, 0, false)]
        public void AnItemWhoseConditionIsNotMetWearsTheLockAndIsRefusedUntilItIsMet(ConditionUnlock condition, int number, bool metByOnePurchase)
        {
            // With metByOnePurchase, buying ItemNil is what meets the count for UniqueWarriDumb;
            // ImportUnlockCondition and CustomMessage stay unmet whatever is bought.
            Catalogue(Free);
            Catalogue(ItemID.ItemNil, Price(10));
            Catalogue(ItemID.WarriDumb, Price(10, 0, condition, number, _tag, "Win a run"));
            Catalogue(ItemID.UniqueWarriDumb, Price(10, 0, condition, number, _tag, "Win a run"));
            StartGame(material1: 100);
            OpenArmory();

            Assert.True(WearsLock(ItemID.WarriDumb));
            Click(ItemID.WarriDumb);
            var requirement = string.Join("|", _requirement.GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text));
            // CustomMessage shows its own text; the others show a bracketed key from the
            // uppercased name, for example [COND_REQUIREMENT_UNLOCKITEMREQUIRE].
            Assert.Contains(condition == ConditionUnlock.CustomMessage ? "Win a run" : "[COND_REQUIREMENT_" + condition.ToString().ToUpper() + "]", requirement);
            PressUnlock();
            Assert.False(Data.IsItemUnlocked(ItemID.WarriDumb));
            // The refused press takes nothing from the 100.
            Assert.Equal(100, Data.GlobalGameData.material1);

            Click(ItemID.ItemNil);
            PressUnlock();
            Assert.True(Data.IsItemUnlocked(ItemID.ItemNil));

            Assert.Equal(!metByOnePurchase, WearsLock(ItemID.UniqueWarriDumb));
            Click(ItemID.UniqueWarriDumb);
            PressUnlock();
            Assert.Equal(metByOnePurchase, Data.IsItemUnlocked(ItemID.UniqueWarriDumb));
            // Each purchase costs 10: 100 less ItemNil is 90, and less UniqueWarriDumb is 80.
            Assert.Equal(metByOnePurchase ? 80 : 90, Data.GlobalGameData.material1);
        }

        [Fact]
        public void TheLockedItemsArePagedByWhatTheGridHoldsAndABoughtOneLeavesItsPage()
        {
            var ids = new[] { ItemID.Test, ItemID.ItemNil, ItemID.WarriDumb, ItemID.UniqueWarriDumb, ItemID.TimeToTakeRest };
            foreach (var id in ids)
            {
                Catalogue(id, Price(0));
            }
            // A 2 by 2 grid holds four items per page, so five locked items make two pages.
            StartGame(width: 2, height: 2);
            OpenArmory();
            var current = Get<TextMeshProUGUI>(_page, "currentNumberPage");

            // Packed from the end of the list: the last four fill the first page's four cells.
            Assert.Equal(ids.Skip(1), Shown);
            Assert.Equal(("1", "2"), (current.text, Get<TextMeshProUGUI>(_page, "maxNumberPage").text));
            // Page one disables left and page two disables right.
            Assert.Equal((false, true), (_page.BtnLeft.interactable, _page.BtnRight.interactable));
            _page.BtnRight.onClick.Invoke();
            Step();
            Assert.Equal(new[] { ItemID.Test }, Shown);
            Assert.Equal("2", current.text);
            Assert.Equal((true, false), (_page.BtnLeft.interactable, _page.BtnRight.interactable));

            _page.BtnLeft.onClick.Invoke();
            Step();
            Click(ItemID.WarriDumb);
            PressUnlock();
            _page.BtnRight.onClick.Invoke();
            Step();
            _page.BtnLeft.onClick.Invoke();
            Step();
            // Page one keeps its other three after the purchase; Test is not pulled forward from
            // page two into the freed cell.
            Assert.Equal(new[] { ItemID.ItemNil, ItemID.UniqueWarriDumb, ItemID.TimeToTakeRest }, Shown);
        }

        [Fact]
        public void ATooltipPinnedWhileThePadHighlightsTheTableStaysPinnedUntilBackIsPressed()
        {
            Catalogue(ItemID.WarriDumb, Price(30));
            StartGame();
            OpenArmory();
            // A pad button, then the stick, shows the pad's highlight on the table.
            var player = Rewired.ReInput.players.GetPlayer(0);
            // Switching to the joystick and moving the stick makes the table show the pad's
            // highlight, which the pin must outlast.
            player.controllers.UseController(Rewired.ControllerType.Joystick);
            player.PressButton("Select");
            Step();
            player.SetAxis("Left Vertical", 1f);
            Step();
            player.SetAxis("Left Vertical", 0f);
            Step(20);
            // The tooltip manager from the shared container, whose LockTooltip tells whether the
            // tooltip is pinned.
            var tooltip = VContainer.IObjectResolverExtensions.Resolve<IArmoryRoomTooltipManager>(CoreLifetimeScope.SharedContainer);

            Click(ItemID.WarriDumb);
            Assert.True(tooltip.LockTooltip);
            // Only Back unpins it; the pad's highlight alone does not.
            player.PressButton("Back");
            Step();
            Assert.False(tooltip.LockTooltip);
        }

        [Fact]
        public void TheDoorCutsceneSwitchesOnTheShakersOfEveryLampAndStopsTheBeamTrackingItsChanges()
        {
            StartGame();
            var door = Object.FindObjectOfType<ArmoryDoorManager>();
            var lamps = Get<List<GameObject>>(door, "vFXDoor");
            // A second lamp object makes the check cover more than the door's first lamp.
            lamps.Add(new GameObject("Second Lamps"));
            var shakers = lamps.Select(lamp => lamp.AddComponent<MoreMountains.Feedbacks.MMLightShaker>()).ToList();
            door.PlayArmoryCutSceneSequence();
            // 120 frames give the cutscene time to reach the lamps and the beam.
            Step(120);

            Assert.All(shakers, shaker => Assert.True(shaker.enabled));
            // The beam stops tracking changes once the cutscene has played.
            Assert.False(Get<VLB.VolumetricLightBeamSD>(door, "lightVFXDoor").trackChangesDuringPlaytime);
        }
    }
}
