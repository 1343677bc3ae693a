/*
 * Checks the character upgrade screen's passive rows: buying levels, the prices, pips and texts
 * that follow, and refunds paid for in material2. LoadUpgradeScreen registers a passive manifest,
 * builds a pip prefab and a row prefab, then builds the screen inside the home zone loader and
 * wires its fields. It opens the screen and steps once so the rows exist. Purchases go through
 * Click, which hovers a row before invoking its button, because the tests show a click without the
 * hover buys nothing. Balances are read back from DataManager after each action.
 */
using System.Linq;
using I2.Loc;
using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UpgradeTests : EngineTest
    {
        private static DataManager Data => DataManager.Instance;

        /// <summary>A passive with one entry per level; each level's value is half its price.</summary>
        private static PassiveData Passive(PassiveID id, params int[] prices)
        {
            var passive = ScriptableObject.CreateInstance<PassiveData>();
            passive.passiveID = id;
            // Levels follow the order of prices, and maxLevel is their count; prices 10, 20, 40
            // give values 5, 10 and 20.
            passive.maxLevel = prices.Length;
            passive.shortFormat = "%";
            passive.levels = prices.Select(p => new PassiveData.PassiveLevel { price = p, value = p / 2f }).ToList();
            return passive;
        }

        /// <summary>
        /// The home zone's services (DifficultyTests.LoadHomeZone) and the upgrade
        /// screen with its row prefab, as the scene holds them; the screen is then opened.
        /// </summary>
        private static UIUpgradeCharacter LoadUpgradeScreen(float refundPrice, params PassiveData[] passives)
        {
            var config = ScriptableObject.CreateInstance<GameConfig>();
            config.pricePassiveRefund = refundPrice;
            var manifest = ScriptableObject.CreateInstance<PassiveDataManifest>();
            manifest.list = passives.ToList();
            // Registered under the manifest's resource path, and also handed straight to the
            // screen below.
            EngineLoop.RegisterAsset("Manifests/PassiveDataManifest", manifest);

            var pipPrefab = EngineLoop.Prefab("Pip");
            // Each pip's background is the child Image named On; PipsOn counts the pips whose IsOn
            // is true.
            Set(pipPrefab.AddComponent<UIUpgradeLevel>(), "background", UI<Image>("On", pipPrefab.transform));
            var rowPrefab = EngineLoop.Prefab("PassiveItem");
            rowPrefab.AddComponent<RectTransform>();
            // Each of the row's fields is wired to a named element under the prefab; the screen
            // lists one row per passive, as ItemList shows.
            var row = rowPrefab.AddComponent<UIPassiveItem>();
            Set(row, "_handlePointer", rowPrefab.AddComponent<UIHandlePointer>());
            Set(row, "textName", UI<TextMeshProUGUI>("Name", rowPrefab.transform));
            Set(row, "textDes", UI<TextMeshProUGUI>("Description", rowPrefab.transform));
            Set(row, "textPrice", UI<TextMeshProUGUI>("Price", rowPrefab.transform));
            Set(row, "textNextRank", UI<TextMeshProUGUI>("NextRank", rowPrefab.transform));
            Set(row, "upgradeLevelContainer", UI<RectTransform>("Levels", rowPrefab.transform));
            Set(row, "upgradeLevelPrefab", pipPrefab.GetComponent<UIUpgradeLevel>());
            Set(row, "upgradeButton", UI<Button>("Upgrade", rowPrefab.transform));
            Set(row, "feedbackUpgradeButton", UI<MMFeedbacks>("UpgradeFeedback", rowPrefab.transform));

            UIUpgradeCharacter screen = null;
            // The screen is built inside the home zone's loading callback, and the config carries
            // the refund price.
            DifficultyTests.LoadHomeZone(_ =>
            {
                var go = new GameObject("UpgradeCharacter", typeof(RectTransform), typeof(CanvasGroup));
                screen = go.AddComponent<UIUpgradeCharacter>();
                var root = UI<RectTransform>("Root", go.transform);
                var container = UI<RectTransform>("Container", root);
                var content = UI<GridLayoutGroup>("Content", container);
                var back = UI<Button>("Back", root);
                var refund = UI<Button>("Refund", root);
                back.gameObject.AddComponent<UIHandlePointer>();
                refund.gameObject.AddComponent<UIHandlePointer>();
                Set(screen, "_rootTransform", root);
                Set(screen, "canvasGroup", go.GetComponent<CanvasGroup>());
                Set(screen, "container", container);
                Set(screen, "contentContainer", content.transform);
                Set(screen, "_gridContent", content);
                Set(screen, "scrollRect", UI<ScrollRect>("Scroll", container));
                Set(screen, "_scrollBarController", UI<UIScrollBarController>("ScrollBar", container));
                Set(screen, "passiveItemPrefab", row);
                Set(screen, "_passiveDataManifest", manifest);
                Set(screen, "buttonBack", back);
                Set(screen, "buttonRefund", refund);
                Set(screen, "textPrice", UI<TextMeshProUGUI>("RefundPrice", refund.transform));
                Set(screen, "iconPrice", UI<Image>("RefundIcon", refund.transform));
            }, config: config);
            // Opened without animation; the Step lets the screen fill its rows before they are
            // read.
            screen.ShowAnimated(false);
            Step();
            return screen;
        }

        private static Button UpgradeButton(UIPassiveItem row) => Get<Button>(row, "upgradeButton");

        private static string Price(UIPassiveItem row) => Get<TextMeshProUGUI>(row, "textPrice").text;

        private static int PipsOn(UIPassiveItem row)
            => Get<Transform>(row, "upgradeLevelContainer").GetComponentsInChildren<UIUpgradeLevel>().Count(p => p.IsOn);

        /// <summary>A click on a row's upgrade button, made with the mouse over that row.</summary>
        private static void Click(UIUpgradeCharacter screen, UIPassiveItem row)
        {
            // The hover comes first, because invoking the same button with no hovered row does
            // nothing.
            screen.HoverPassiveItem(row);
            UpgradeButton(row).onClick.Invoke();
        }

        [Fact]
        public void EachLevelCostsItsOwnPriceAndShowsItsValueUntilTheMaximumLevel()
        {
            var source = new LanguageSourceData();
            source.languages.Add("English");
            source.terms.Add(new TermData { Term = "UI_Upgrade_Character_AttachSellIncrease_Description", Languages = new[] { "Sell {0}" } });
            LocalizationManager.AddSource(source);
            var screen = LoadUpgradeScreen(0f, Passive(PassiveID.AttachSellIncrease, 10, 20, 40));
            // 100 of material1: prices 10, 20 and 40 leave 90, then 70, then 30.
            Data.AddMaterial(100, 0);
            var row = screen.ItemList.Single();
            var description = Get<TextMeshProUGUI>(row, "textDes");
            var nextRank = Get<TextMeshProUGUI>(row, "textNextRank");
            Assert.Equal("10", Price(row));
            // One pip per level, all off at the start.
            Assert.Equal(3, Get<Transform>(row, "upgradeLevelContainer").childCount);

            // Without the pointer over the row a click buys nothing.
            UpgradeButton(row).onClick.Invoke();
            Assert.Equal(100, Data.GlobalGameData.material1);

            Click(screen, row);
            Assert.Equal(90, Data.GlobalGameData.material1);
            Assert.Equal(1, PipsOn(row));
            Assert.Equal("20", Price(row));
            // After level 1 the description shows the current value +5%, and the next rank shows
            // level 2's value, 10%.
            Assert.EndsWith(">+5%</color>", description.text);
            Assert.EndsWith(">10%", nextRank.text);
            Assert.Equal(5f, Data.GetCurrentUpgradeValue(PassiveID.AttachSellIncrease));

            Click(screen, row);
            Assert.Equal(70, Data.GlobalGameData.material1);
            Assert.Equal("40", Price(row));

            Click(screen, row);
            Assert.Equal(30, Data.GlobalGameData.material1);
            Assert.Equal(3, PipsOn(row));
            // At max level both the upgrade button and the next-rank text hide.
            Assert.False(UpgradeButton(row).gameObject.activeSelf);
            Assert.False(nextRank.gameObject.activeSelf);
            Assert.Equal(20f, Data.GetCurrentUpgradeValue(PassiveID.AttachSellIncrease));

            // Select on a maxed row (the controller's path) charges nothing.
            row.PerformUpgrade();
            Assert.Equal(30, Data.GlobalGameData.material1);
            Assert.Equal(3, Data.GetCurrentUpgradeLevel(PassiveID.AttachSellIncrease));
        }

        [Fact]
        public void RefundGivesBackWhatEveryLevelCostAndChargesMaterial2()
        {
            // The refund costs 3 of material2. Levels cost 10 + 20 on the first passive and 5 on
            // the second, 35 in all, so 100 drops to 65.
            var screen = LoadUpgradeScreen(3f, Passive(PassiveID.AttachSellIncrease, 10, 20), Passive(PassiveID.BabushkaClownDoll, 5));
            Data.AddMaterial(100, 5);
            var first = screen.ItemList[0];
            var second = screen.ItemList[1];
            Click(screen, first);
            Click(screen, first);
            Click(screen, second);
            Assert.Equal(65, Data.GlobalGameData.material1);
            Assert.True(screen.ButtonRefund.interactable);
            Assert.Equal("3", Get<TextMeshProUGUI>(screen, "textPrice").text);

            screen.ButtonRefund.onClick.Invoke();

            // The refund returns all 35 and takes 3 of material2, leaving 2 of 5; every level is
            // cleared and each price returns to its first level's.
            Assert.Equal(100, Data.GlobalGameData.material1);
            Assert.Equal(2, Data.GlobalGameData.material2);
            Assert.Empty(Data.PassiveUpgrades);
            Assert.Equal(0, PipsOn(first));
            Assert.Equal(0, PipsOn(second));
            Assert.Equal("10", Price(first));
            Assert.Equal("5", Price(second));
            Assert.False(screen.ButtonRefund.interactable);
        }

        [Fact]
        public void RefundIsRefusedWithoutUpgradesOrWithMaterial2ShortOfItsPrice()
        {
            var screen = LoadUpgradeScreen(3f, Passive(PassiveID.ItemTier, 10));
            // 5 of material2 covers the price 3, yet with no upgrades bought the button stays off.
            Data.AddMaterial(10, 5);
            Assert.False(screen.ButtonRefund.interactable);

            // Select on the refund button with no upgrades: nothing is charged.
            screen.ButtonRefund.onClick.Invoke();
            Assert.Equal(5, Data.GlobalGameData.material2);

            Click(screen, screen.ItemList[0]);
            Assert.True(screen.ButtonRefund.interactable);
            // Taking 3 of material2 leaves 2, below the refund's price of 3, so the button turns
            // off again.
            Data.SubMaterial(0, 3);
            Assert.False(screen.ButtonRefund.interactable);
        }

        [Fact]
        public void AFreeRefundHidesItsPriceAndNeedsNoMaterial2()
        {
            // A refund price of 0 hides the price text and icon and is allowed with no material2;
            // the refund gives back the 10 spent.
            var screen = LoadUpgradeScreen(0f, Passive(PassiveID.ItemTier, 10));
            Data.AddMaterial(10, 0);
            Click(screen, screen.ItemList[0]);

            Assert.False(Get<TextMeshProUGUI>(screen, "textPrice").gameObject.activeSelf);
            Assert.False(Get<Image>(screen, "iconPrice").gameObject.activeSelf);
            Assert.True(screen.ButtonRefund.interactable);

            screen.ButtonRefund.onClick.Invoke();
            Assert.Equal(10, Data.GlobalGameData.material1);
            Assert.Equal(0, Data.GetCurrentUpgradeLevel(PassiveID.ItemTier));
        }
    }
}
