using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameStart;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TemporaryItemTests : EngineTest
    {
        private UIInventoryManagementScreen _screen;
        private InventoryGrid _grid;
        private InventoryTemporaryPosition _temporary;
        private CharacterManager _hero;

        [Fact]
        public void AnItemMovedOffTheBoardWaitsInTheSpareSlotAndMovesBackWhereTheBoardHasRoom()
        {
            // Two open cells, one above the other: (1, 1) and (1, 2).
            OpenShop(new bool[1, 2] { { true, true } });
            var placed = Place(Item("Sword", 2, 1), 1, 1, Dir.Left);
            var sword = placed.InstancedItem;

            Choose(placed, UIButtonStyle.MoveToTemporary);
            Step();

            Assert.Empty(_grid.PlacedItems);
            var waiting = Waiting(0);
            Assert.Same(sword, waiting.InstancedItem);

            // The board is taken up meanwhile: moving back is refused and the sword keeps waiting.
            var dagger = Place(Item("Dagger", 1, 1), 1, 1);
            Choose(waiting, UIButtonStyle.MoveBackToInventory);
            Step();

            Assert.Same(waiting, Waiting(0));
            Assert.Equal(new[] { dagger.InstancedItem }, _grid.AllInstancedItems());

            // Once the dagger is sold, the sword is placed, turned upright, on the two open cells.
            Choose(dagger, UIButtonStyle.Sell);
            Choose(waiting, UIButtonStyle.MoveBackToInventory);
            Step();

            Assert.Same(sword, At(1, 1));
            Assert.Same(sword, At(1, 2));
            Assert.Null(Waiting(0));
            Assert.False(waiting && waiting.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheSlotsAreTheConfiguredNumberAndOneMoreOnceUnlockedAndWhenAllAreTakenAnItemStaysOnTheBoard()
        {
            var feature = ScriptableObject.CreateInstance<FeatureData>();
            feature.featureID = FeatureID.TemporaryPosition;
            OpenShop(new bool[3, 1] { { true }, { true }, { true } }, slots: 1, beforeRun: game =>
            {
                // The feature is unlocked (a first kill) before the run.
                Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN").list.Add(new UnlockableEntry
                {
                    condition = UnlockTests.Total("ACH_Slot", CollectorEventType.KillCount, 1),
                    unlockReward = feature
                });
                CollectorManager.Instance.Reload();
                game.IncreaseKillCount(1);
            });
            var ring = Item("Ring", 1, 1);
            var first = Place(ring, 1, 1);
            var second = Place(ring, 2, 1);
            var third = Place(ring, 3, 1);

            Assert.Equal(2, _temporary.TemporaryPositionData.Count);
            Choose(first, UIButtonStyle.MoveToTemporary);
            Choose(second, UIButtonStyle.MoveToTemporary);
            Choose(third, UIButtonStyle.MoveToTemporary);
            Step();

            Assert.Same(first.InstancedItem, Waiting(0).InstancedItem);
            Assert.Same(second.InstancedItem, Waiting(1).InstancedItem);
            Assert.Equal(new[] { third.InstancedItem }, _grid.AllInstancedItems());

            // Selling a waiting item pays half its price and frees its slot for the next one.
            int gold = _hero.Gold;
            Choose(Waiting(0), UIButtonStyle.Sell);
            Step();

            Assert.Equal(gold + 10, _hero.Gold);
            Assert.Null(Waiting(0));
            Choose(third, UIButtonStyle.MoveToTemporary);
            Step();

            Assert.Same(third.InstancedItem, Waiting(0).InstancedItem);
            Assert.Empty(_grid.PlacedItems);
        }

        [Fact]
        public void WithTheSlotsSwitchedOffTheBoardsMenuOffersNoMoveToThem()
        {
            OpenShop(new bool[1, 1] { { true } }, useSlots: false);
            var ring = Place(Item("Ring", 1, 1), 1, 1);

            Assert.DoesNotContain(Menu(ring), button => button.style == UIButtonStyle.MoveToTemporary);
            Assert.Contains(Menu(ring), button => button.style == UIButtonStyle.Sell);
            Assert.False(_temporary.HaveEmptyPosition);
        }

        [Fact]
        public void ItemsLeftWaitingWhenTheFloorEndsAreGoneOnTheNextOneAndThoseThatDissolveAreSold()
        {
            OpenShop(new bool[2, 1] { { true }, { true } }, slots: 2);
            var sword = Place(Item("Sword", 1, 1, "Custom/UberProp"), 1, 1);
            var ring = Place(Item("Ring", 1, 1), 2, 1);
            Choose(sword, UIButtonStyle.MoveToTemporary);
            Choose(ring, UIButtonStyle.MoveToTemporary);
            Step();
            var waiting = new[] { Waiting(0), Waiting(1) };
            int gold = _hero.Gold;

            ShopTests.NextFloor(_screen);

            // The sword, whose material dissolves, is sold as it goes; the ring is only dropped.
            Assert.Equal(1, Object.FindObjectOfType<LevelManager>().CurrentLevel);
            Assert.Equal(gold + 10, _hero.Gold);
            Assert.All(_temporary.TemporaryPositionData, slot => Assert.Null(slot.item));
            Assert.All(_temporary.TemporaryPositionData, slot => Assert.Equal(0, slot.transform.childCount));
            Assert.All(waiting, item => Assert.False(item && item.gameObject.activeInHierarchy));
            Assert.Empty(_grid.PlacedItems);
        }

        [Fact]
        public void TheSlotStaysThreeCellsBeforeTheMiddleColumnWhenALevelUpGrowsTheBoard()
        {
            // A 3 x 3 board whose middle cell is open; opening the cell on its left grows it by a column.
            OpenShop(new bool[1, 1] { { true } }, expansion: true);
            var ring = Place(Item("Ring", 1, 1), 1, 1);
            Choose(ring, UIButtonStyle.MoveToTemporary);
            Step();
            var waiting = Waiting(0);

            Assert.Equal(new Vector3(1f, 0f, -3f), _temporary.TemporaryPositionData[0].transform.position);

            Object.FindObjectOfType<InventoryLevelUpController>(true).BeginLevelUp(1, _grid);
            Step();
            Object.FindObjectsOfType<LevelUpButtonController>().Single(b => b.ExpansionPosition == new Vector2Int(0, 1)).EmitOnclick();
            Step();

            Assert.Equal(new Vector2Int(4, 3), _grid.GetSizeInventory());
            Assert.Equal(new Vector3(2f, 0f, -3f), _temporary.TemporaryPositionData[0].transform.position);
            Assert.Same(waiting, Waiting(0));
            Assert.Equal(2f, waiting.transform.position.x);
        }

        /// <summary>
        /// The start's game scene in the shop after the first floor: the hero's board opened by the
        /// mask, the spare slots (their count in the config); with expansion, the board grows when a
        /// level-up opens a cell on its edge.
        /// </summary>
        private void OpenShop(bool[,] mask, int slots = 1, bool useSlots = true, bool expansion = false, System.Action<TAGameManager> beforeRun = null)
        {
            var data = GameData.Register();
            data.gameConfig.numberTemporaryPosition = slots;
            data.gameConfig.useInventoryTemporaryPosition = useSlots;
            data.character.startingInventoryMask.mask = mask;
            data.character.startingWeaponsSelection.Clear();
            data.levelManifest = ShopTests.Floors();
            _screen = ShopTests.OpenShop(data, () =>
            {
                if (expansion)
                {
                    Set(Get<InventoryGrid>(Object.FindObjectOfType<UIInventoryManagementScreen>(true), "characterInventoryGrid"), "enableExpansionBehavior", true);
                }
            }, beforeRun);
            _grid = Get<InventoryGrid>(_screen, "characterInventoryGrid");
            _temporary = Object.FindObjectOfType<InventoryTemporaryPosition>();
            _hero = Object.FindObjectOfType<CharacterManager>();
        }

        private GridPlacedItem Place(InventoryItemData item, int x, int y, Dir dir = Dir.Down)
        {
            Assert.True(_grid.PlaceItem(new InstancedItem(item, ItemRarity.Common), new Vector2Int(x, y), dir, true));
            return _grid.Grid[new Vector2Int(x, y)].PlacedItem;
        }

        private InstancedItem At(int x, int y) => _grid.Grid[new Vector2Int(x, y)].PlacedItem?.InstancedItem;

        /// <summary>The item waiting in the spare slot at <paramref name="index"/>, or null.</summary>
        private UIInventoryTemporaryItem Waiting(int index) => _temporary.TemporaryPositionData[index].item?.GetComponent<UIInventoryTemporaryItem>();

        /// <summary>The entries of the item's context menu, as its tooltip builds them.</summary>
        private static List<UIButon> Menu(object item)
        {
            var builder = new TooltipBuilder(null, null);
            MethodInfo build = null;
            for (var type = item.GetType(); build == null; type = type.BaseType)
            {
                build = type.GetMethod("BuildTooltip", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            }
            build.Invoke(item, new object[] { builder });
            return builder.ListButtons;
        }

        /// <summary>Clicks the entry of the item's context menu: its button calls the callback.</summary>
        private static void Choose(object item, UIButtonStyle style) => Menu(item).Single(button => button.style == style).callbackFun();

        /// <summary>An accessory of width x height cells priced 20, its board model a mesh two levels down, drawn with the shader.</summary>
        private static InventoryItemData Item(string name, int width, int height, string shader = "Standard")
        {
            var item = ScriptableObject.CreateInstance<InventoryItemData>();
            item.name = item.itemName = name;
            item.width = width;
            item.height = height;
            Set(item, "price", 20);
            var model = EngineLoop.Prefab(name);
            var shape = new GameObject("Model");
            shape.transform.SetParent(model.transform);
            var mesh = new GameObject("Mesh", typeof(MeshRenderer));
            mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(shader));
            mesh.transform.SetParent(shape.transform);
            model.AddComponent<GridItemController>();
            item.gridPrefab = model;
            return item;
        }
    }
}
