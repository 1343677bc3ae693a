/*
 * Tests the run's shop: which rarities its offers roll, the prices and gold taken by buys and
 * rerolls, and the rules for reroll cost. Each test calls Data to register the assets from
 * ShopData, edits them, then calls OpenShop. OpenShop loads the scene, picks the hero, starts the
 * run and steps until the shop screen is active. Buy, Reroll and NextFloor click the screen's
 * controls and then step a frame. ShopData, OpenShop, NextFloor and Floors are internal static so
 * other test classes can build on them; SpawnTests uses Floors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameStart;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : EngineTest
    {
        /// <summary>
        /// The first three fields are filled by Data and the rest by OpenShop, so they are null
        /// until those run.
        /// </summary>
        private GameData _data;
        private InventoryItemManifest _manifest;
        private CharacterData _character;
        private TAGameManager _gameManager;
        private CharacterManager _characterManager;
        private LevelManager _levelManager;
        private UIInventoryManagementScreen _screen;
        private UIShopPresenter _presenter;
        private InventoryGrid _grid;
        private UberButton _rollButton;

        private ItemRarityTable Table => _manifest.itemRarityTable;
        /// <summary>
        /// This list is read fresh each time, because a reroll or a new floor replaces the offers.
        /// </summary>
        private List<UIShopItem3D> Offers => _presenter.Items3D;

        [Fact]
        public void OffersTakeTheTierTheRarityTableWeightsForTheFloor()
        {
            Data();
            Table.levelTierChances = new List<ItemRarityTable.LevelTierChance>
            {
                new ItemRarityTable.LevelTierChance { level = 0, tierWeights = new List<float> { 1f, 0f, 0f, 0f } },
                new ItemRarityTable.LevelTierChance { level = 1, tierWeights = new List<float> { 0f, 0f, 1f, 0f } }
            };
            OpenShop();

            // Five offers: three accessories fixed by the 3-to-3 count range, plus two weapons.
            Assert.Equal(5, Offers.Count);
            Assert.All(Offers, offer => Assert.Equal(ItemRarity.Common, offer.InstancedItem.Rarity));

            NextFloor();

            Assert.Equal(1, _levelManager.CurrentLevel);
            Assert.Equal(5, Offers.Count);
            Assert.All(Offers, offer => Assert.Equal(ItemRarity.Epic, offer.InstancedItem.Rarity));
        }

        [Fact]
        public void TheHerosLuckScalesTheTierWeights()
        {
            Data();
            _character.stat.luck = 100f;
            // With luck 100, tier 0's weight of 1 is brought to 1 + 100 × -0.01 = 0 and tier 1's
            // to 2. Only tier 1 can roll, and it is Rare.
            Table.luckBonusPerPoint = new List<float> { -0.01f, 0.01f, 0f, 0f };
            Table.levelTierChances = new List<ItemRarityTable.LevelTierChance>
            {
                new ItemRarityTable.LevelTierChance { level = 0, tierWeights = new List<float> { 1f, 1f, 0f, 0f } }
            };
            OpenShop();

            Assert.Equal(5, Offers.Count);
            Assert.All(Offers, offer => Assert.Equal(ItemRarity.Rare, offer.InstancedItem.Rarity));
        }

        [Fact]
        public void TheHerosItemPriceStatLowersThePriceShownAndTaken()
        {
            Data();
            _character.stat.goldStart = 25;
            _character.stat.itemPrice = -50f;
            foreach (var item in _manifest.items)
            {
                // The price is set by field name on every item so that whichever item is offered
                // first costs 30.
                Set(item, "price", 30);
            }
            OpenShop();
            var bought = Offers[0];

            // A price of 30 lowered by 50% shows 15. Buying it takes 25 down to 10 gold.
            Assert.Equal("15g", Get<TextMeshPro>(bought, "textItemPrice").text);
            Buy(bought);

            Assert.Equal(10, _characterManager.Gold);
            Assert.Equal(new[] { bought.InstancedItem }, _grid.AllInstancedItems());
        }

        [Fact]
        public void EachConsumableBoughtRaisesItsNextPrice()
        {
            Data();
            // Removing Belt leaves exactly three accessories for three slots, so Ring is always
            // offered and Single finds it.
            _manifest.items.RemoveAll(item => item.name == "Belt");
            var potion = _manifest.items.Find(item => item.name == "Ring");
            potion.isConsumable = true;
            potion.inflationRate = 0.5f;
            OpenShop();
            // The offer is found again on each use, because the bought offer leaves the shop and
            // the reroll makes new ones.
            Func<UIShopItem3D> offer = () => Offers.Single(o => o.InstancedItem.ItemData == potion);
            Assert.Equal("10g", Get<TextMeshPro>(offer(), "textItemPrice").text);

            Buy(offer());
            Reroll();

            // 100 minus 10 for the potion, minus 1 for the reroll. An inflation rate of 0.5 then
            // raises the potion's next price from 10 to 15.
            Assert.Equal(100 - 10 - 1, _characterManager.Gold);
            Assert.Equal("15g", Get<TextMeshPro>(offer(), "textItemPrice").text);
            Buy(offer());
            Assert.Equal(100 - 10 - 1 - 15, _characterManager.Gold);
        }

        [Fact]
        public void ABuyThatFindsNoRoomInTheInventoryTakesNoGold()
        {
            Data();
            // A 1 x 1 mask gives the inventory a single cell. The first buy fills it, and the
            // second finds no room.
            _character.startingInventoryMask.mask = new bool[1, 1] { { true } };
            OpenShop();
            var placed = Offers[0];
            var unplaced = Offers[1];

            Buy(placed);
            Buy(unplaced);

            // Only the first buy's 10 gold is taken; the unplaced offer stays in the shop.
            Assert.Equal(90, _characterManager.Gold);
            Assert.Equal(new[] { placed.InstancedItem }, _grid.AllInstancedItems());
            Assert.Contains(unplaced, Offers);
        }

        [Fact]
        public void EachRerollCostsMoreAndARerollIsRefusedWhenTheGoldIsShort()
        {
            Data();
            _character.stat.goldStart = 10;
            Table.baseRollCost = 2;
            Table.rollCostPerLevel = 1;
            Table.rollCostPerReroll = 3;
            OpenShop();
            // The cost is base 2 + 1 per floor level × 0 + 3 per reroll already made: 2, then 5,
            // then 8.
            Assert.EndsWith(">2g", _rollButton.Text.text);

            Reroll();
            Assert.Equal(8, _characterManager.Gold);
            Assert.EndsWith(">5g", _rollButton.Text.text);

            Reroll();
            Assert.Equal(3, _characterManager.Gold);
            Assert.EndsWith(">8g", _rollButton.Text.text);
            // 8 exceeds the 3 gold left, so the button is disabled, and the click below changes
            // neither the gold nor the offers.
            Assert.False(_rollButton.IsInteractable);

            var shown = Offers.Select(offer => offer.InstancedItem).ToList();
            Reroll();
            Assert.Equal(3, _characterManager.Gold);
            Assert.Equal(shown, Offers.Select(offer => offer.InstancedItem));
        }

        [Fact]
        public void AFreeRerollCostsNothingAndLeavesThePriceWhereItWas()
        {
            Data();
            _character.stat.freeRoll = 1;
            Table.baseRollCost = 2;
            Table.rollCostPerReroll = 3;
            OpenShop();
            var shown = Offers.Select(offer => offer.InstancedItem).ToList();
            // One free roll shows a price of 0.
            Assert.EndsWith(">0g", _rollButton.Text.text);

            Reroll();

            Assert.Equal(100, _characterManager.Gold);
            Assert.DoesNotContain(Offers, offer => shown.Contains(offer.InstancedItem));
            // The free roll did not count as a reroll, so the price is back at the base 2 and not
            // 5.
            Assert.EndsWith(">2g", _rollButton.Text.text);
            Reroll();
            Assert.Equal(98, _characterManager.Gold);
        }

        [Fact]
        public void ASecondRunRollsEachAccessoryOnce()
        {
            Data();
            OpenShop();
            // A second run starts on the loaded scene before accessories are rolled.
            _gameManager.StartRun();

            var accessories = UnityEngine.Object.FindObjectOfType<ItemRollService>()
                .RollAccessories(new List<InstancedItem>(), 8, 0, new ItemRarityTable.LuckChance());

            // The call with 8 returns only 4 items, one for each of the manifest's four
            // accessories, with none repeated.
            Assert.Equal(4, accessories.Count);
            Assert.Equal(4, accessories.Select(item => item.ItemData).Distinct().Count());
        }

        [Fact]
        public void TheRerollCostStartsOverAtTheNextFloorsShop()
        {
            Data();
            Table.baseRollCost = 2;
            Table.rollCostPerLevel = 1;
            Table.rollCostPerReroll = 3;
            OpenShop();
            Reroll();
            Reroll();

            NextFloor();

            // On floor 1 the cost is 2 + 1 × 1 = 3, with the rerolls from floor 0 no longer
            // counted.
            Assert.EndsWith(">3g", _rollButton.Text.text);
            Reroll();
            // 100 minus 2 and 5 for the rerolls on floor 0, minus 3 for the first reroll on floor
            // 1, leaves 90.
            Assert.Equal(100 - 2 - 5 - 3, _characterManager.Gold);
        }

        private void Reroll()
        {
            _rollButton.Button.onClick.Invoke();
            Step();
        }

        private void Buy(UIShopItem3D offer)
        {
            // The buy goes through the button's mouse-down handler, followed by a frame so the
            // purchase takes effect.
            Get<ButtonBuy>(offer, "buyButton").MouseDown(0);
            Step();
        }

        private void Data()
        {
            _data = ShopData();
            _manifest = _data.itemManifest;
            _character = _data.character;
        }

        /// <summary>
        /// The data assets: the start's, with a shop of three weapons (one tag) and four accessories, each
        /// 10 gold at the lowest tier, in place of its items and rarity table; a shop shows three accessories and two weapons;
        /// the hero starts with no weapon and 100 gold; every floor is an empty room.
        /// </summary>
        internal static GameData ShopData()
        {
            var data = GameData.Register();
            data.gameConfig.numberTemporaryPosition = 0;
            // With the starting weapon choices cleared, the hero starts with no weapon, so the
            // grid holds only bought items.
            data.character.startingWeaponsSelection.Clear();
            var manifest = data.itemManifest;
            manifest.items.Clear();
            manifest.itemRarityTable = new ItemRarityTable();
            var blade = ScriptableObject.CreateInstance<ItemTag>();
            blade._id = "Blade";
            foreach (var name in new[] { "Sword", "Axe", "Mace", "Ring", "Amulet", "Boots", "Belt" })
            {
                // Sword, Axe and Mace become weapon data, and the other four become plain items.
                var item = name == "Sword" || name == "Axe" || name == "Mace" ? ScriptableObject.CreateInstance<InventoryWeaponData>() : ScriptableObject.CreateInstance<InventoryItemData>();
                item.name = name;
                // Each item's grid prefab carries a Model child with a Mesh child, whose renderer
                // has a material with a null shader. Weapons also use the Model as their mounted
                // prefab.
                var model = EngineLoop.Prefab(name);
                var shape = new GameObject("Model");
                shape.transform.SetParent(model.transform);
                var mesh = new GameObject("Mesh", typeof(MeshRenderer));
                mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                mesh.transform.SetParent(shape.transform);
                model.AddComponent<GridItemController>();
                item.gridPrefab = model;
                if (item is InventoryWeaponData)
                {
                    item.tags.Add(blade);
                    item.mountedPrefab = shape;
                }
                manifest.items.Add(item);
            }
            manifest.itemRarityTable.itemCountRanges = new List<ItemRarityTable.ItemCountRange> { new ItemRarityTable.ItemCountRange { itemMin = 3, itemMax = 3 } };
            data.character.stat.goldStart = 100;
            // A 3 x 2 mask with every cell true gives six free inventory cells.
            data.character.startingInventoryMask.mask = new bool[3, 2] { { true, true }, { true, true }, { true, true } };
            data.levelManifest = Floors();
            return data;
        }

        private void OpenShop()
        {
            _screen = OpenShop(_data);
            _presenter = Get<UIShopPresenter>(_screen, "shopPresenter");
            _gameManager = UnityEngine.Object.FindObjectOfType<TAGameManager>();
            _characterManager = UnityEngine.Object.FindObjectOfType<CharacterManager>();
            _levelManager = UnityEngine.Object.FindObjectOfType<LevelManager>();
            _grid = Get<InventoryGrid>(_screen, "characterInventoryGrid");
            _rollButton = Get<UberButton>(_screen, "btnRoll");
        }

        /// <summary>
        /// Loads the game scene (with <paramref name="additions"/> made in the same load), picks the hero
        /// and starts the run; its first floor has no enemies, so it is cleared at once and the shop
        /// opens. Returns the inventory screen, showing the shop.
        /// </summary>
        internal static UIInventoryManagementScreen OpenShop(GameData data, Action additions = null, Action<TAGameManager> beforeRun = null)
        {
            UIInventoryManagementScreen screen = null;
            // More floors than a test plays, so that each floor's end is a stage clear.
            data.gameConfig.standardFloorCount = 20;
            EngineLoop.Load(() =>
            {
                GameScene.Build(data);
                screen = UnityEngine.Object.FindObjectOfType<UIInventoryManagementScreen>(true);
                additions?.Invoke();
            });
            // One frame runs after load before the hero is picked and the run starts.
            Step();
            var gameManager = UnityEngine.Object.FindObjectOfType<TAGameManager>();
            beforeRun?.Invoke(gameManager);
            // The hero is selected before ReloadCharacter so that the reload uses it, and StartRun
            // follows the reload.
            DataManager.Instance.SelectedCharacter = data.character;
            gameManager.ReloadCharacter(true);
            gameManager.StartRun();
            WaitForShop(screen);
            return screen;
        }

        /// <summary>
        /// Leaves the shop by its next-level button; the next floor is cleared at once too.
        /// </summary>
        private void NextFloor() => NextFloor(_screen);

        internal static void NextFloor(UIInventoryManagementScreen screen)
        {
            Get<Button>(screen, "btnNextLevel").onClick.Invoke();
            // Up to 600 frames are stepped while the shop closes, and then WaitForShop waits for
            // it to reopen on the next floor.
            for (int i = 0; i < 600 && screen.gameObject.activeSelf; i++)
            {
                Step();
            }
            WaitForShop(screen);
        }

        /// <summary>
        /// Runs frames until the floor-clear routine has shown the shop, then one more for its offers' Start.
        /// </summary>
        private static void WaitForShop(UIInventoryManagementScreen screen)
        {
            // The loop is capped at 600 frames, so if the shop never becomes active the assert
            // below fails instead of hanging.
            for (int i = 0; i < 600 && !(screen.gameObject.activeSelf && screen.InventoryState == InventoryState.Active); i++)
            {
                Step();
            }
            Assert.Equal(InventoryState.Active, screen.InventoryState);
            // This extra frame lets the new offers run their Start before the test reads them.
            Step();
        }

        /// <summary>
        /// One floor, used for every level: an empty 4 x 4 room.
        /// </summary>
        internal static LevelDataManifest Floors()
        {
            var map = ScriptableObject.CreateInstance<MapData>();
            map.mainMapData = ScriptableObject.CreateInstance<MapPiecesData>();
            // A single piece set with chance 1, so every piece comes from set 0.
            map.mainMapData.setChanceData.Add(new DataSetChance { setID = 0, chance = 1 });
            // Each of the five piece kinds has one prefab, named after its enum value.
            foreach (var piece in new[] { PieceID.Floor, PieceID.WallUp, PieceID.WallDown, PieceID.WallLeft, PieceID.WallRight })
            {
                var prefab = new PiecePrefabData { prefab = EngineLoop.Prefab(piece.ToString()), chance = 1, placePositions = new List<PlacePosition>() };
                map.mainMapData.mapPiecesData.Add(new PieceData
                {
                    pieceID = piece,
                    prefabsDataSet = new List<PiecePrefabDataSet> { new PiecePrefabDataSet { numbersHeight = 1, piecesPrefabData = new List<PiecePrefabData> { prefab } } }
                });
            }
            var level = ScriptableObject.CreateInstance<LevelData>();
            // The chest config gets an empty animation curve rather than none.
            level.chestData = new ChestConfig { animationCurve = new AnimationCurve() };
            level.mapData = new MapConfig { mapData = map, roomSize = new Vector2Int(4, 4), tileSize = 4, numbersHeight = 1 };
            var floors = ScriptableObject.CreateInstance<LevelDataManifest>();
            // The level list is set by field name; the single entry serves every floor.
            Set(floors, "levelDatas", new List<LevelData> { level });
            return floors;
        }
    }
}
