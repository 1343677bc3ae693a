using System.Collections.Generic;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using static GameStart.GameScenes;

namespace GameStart
{
    /// <summary>
    /// The screens that hold or end a run, in the "Game" scene: the pause screen, the game-over
    /// screen and the victory banner's buttons.
    /// </summary>
    public static partial class GameScene
    {
        /// <summary>
        /// A stat panel of type T: a row of name and value per stat (white, flashing red on a
        /// change) and the description shown when a row is pointed at.
        /// </summary>
        private static T StatPanel<T>(string name, Component parent, StatValue row, GameData data) where T : UIStatPanel
        {
            var panel = Add<T>(name, parent);
            panel.Set("contentTransform", Add<RectTransform>("Stats", panel)).Set("statValuePrefab", row)
                .Set("defaultColor", Color.white).Set("flashColor", Color.red);
            var description = Add<UIDescriptionStat>("Stat Description", panel);
            description.Set("statName", Add<TextMeshProUGUI>("Name", description))
                .Set("statDescription", Add<TextMeshProUGUI>("Text", description))
                .Set("rectTransform", description.GetComponent<RectTransform>())
                .Set("statScalingConfig", data.statScaling);
            AddTo<UIDescriptionStatManager>(panel.gameObject).Set("_descriptionStat", description);
            return panel;
        }

        /// <summary>
        /// The run's end and pause screens on the canvas; the victory banner gets its buttons and
        /// the hero's revive its effect.
        /// </summary>
        private static void RunEnd(Component canvas, GameData data, StatValue statRow, Volume globalVolume, UILevelVictory victory,
            GridPlacedItem placedItem, TAGameManager game, CharacterManager character)
        {
            character.Set("vfxRevivePrefab", GameData.Prefab("Revive VFX")).Set("vfxAlternateRevivePrefab", GameData.Prefab("Revive VFX Low"))
                .Set("vfxReviveDuration", 1f);

            // The pause screen: the hero's stats sliding in, and its buttons. Restart resumes
            // time first, as going back to the main menu does.
            var pause = Add<UIPause>("UI Pause", canvas);
            var pauseRoot = Add<RectTransform>("Root", pause);
            var stats = StatPanel<UIStatPanelV2>("Stat Panel", pauseRoot, statRow, data);
            stats.Set("container", stats.GetComponent<RectTransform>()).Set("_canvasGroup", AddTo<CanvasGroup>(stats.gameObject))
                .Set("rectTransformXOut", -300f);
            pause.Set("_rootTransform", pauseRoot).Set("uiStatPanel", stats).Set("buttonGroup", Buttons(pauseRoot,
                ("Resume", new UnityAction[] { pause.ActionResume }), ("Settings", new UnityAction[] { pause.ActionSettings }),
                ("Restart", new UnityAction[] { pause.ActionResume, game.RestartRun }), ("Main Menu", new UnityAction[] { pause.ActionMainMenu })));

            // The game-over screen: the run's statistics, the hero's grid shown again, its buttons.
            var gameOver = Add<UIGameOver>("UI Game Over", canvas);
            var root = Add<RectTransform>("Root", gameOver);
            var statistics = Add<StatisticsPanel>("Statistics", root);
            statistics.Set("statisticsValuePrefab", StatisticsRow())
                .Set("contentStatistics", Add<RectTransform>("Rows", statistics))
                .Set("statisticsTypes", new List<StatisticsType>
                {
                    StatisticsType.Stage, StatisticsType.Difficulty, StatisticsType.Runtime, StatisticsType.EnemyDefeated,
                    StatisticsType.TotalDamage, StatisticsType.GoldEarned, StatisticsType.InventoryExpanded
                });
            gameOver.Set("_targetVolume", globalVolume)
                .Set("_rootTransform", root)
                .Set("gridEndGameController", EndGameGrid(gameOver, data, placedItem))
                .Set("buttonGroup", Buttons(root, ("Retry", new UnityAction[] { gameOver.ActionRetry }),
                    ("Start Area", new UnityAction[] { gameOver.ActionNewRun }), ("Main Menu", new UnityAction[] { gameOver.ActionMainMenu })));

            // The victory banner's buttons leave the run, hiding the banner first.
            Buttons(victory.transform.Find("Victory"), ("Start Area", new UnityAction[] { victory.Hide, game.GoToCharacterSelect }),
                ("Main Menu", new UnityAction[] { victory.Hide, game.GoToMainMenu }));
        }

        /// <summary>
        /// A statistic's row: its name (localised) and value, which slide and fade in.
        /// </summary>
        private static StatisticsValue StatisticsRow()
        {
            var row = Prefab<StatisticsValue>("Statistics Value");
            var container = Add<RectTransform>("Container", AddTo<RectTransform>(row.gameObject));
            var name = Add<TextMeshProUGUI>("Name", container);
            var value = Add<TextMeshProUGUI>("Value", container);
            return row.Set("nameValue", name).Set("value", value)
                .Set("canvasGroup", AddTo<CanvasGroup>(row.gameObject))
                .Set("i2", AddTo<Localize>(name.gameObject))
                .Set("container", container)
                .Set("rectValue", value.GetComponent<RectTransform>());
        }

        /// <summary>
        /// The hero's grid as the game-over screen shows it again: a copy of game-end cells one unit
        /// wide, under its own canvas, seen by the overlay camera and lit by its light.
        /// </summary>
        private static GridEndGameController EndGameGrid(Component parent, GameData data, GridPlacedItem placedItem)
        {
            var cell = Prefab<GridSlotView3DGameEnd>("Game Over Cell");
            cell.Set("backgroundTransform", GameData.Mesh("Background", cell).transform);
            var grid = Prefab<InventoryGridUIGameOver>("Inventory Grid Game Over");
            grid.Set("cellSize", 1f)
                .Set("cell3dPrefab", cell.gameObject)
                .Set("placedItemPrefab", placedItem)
                .Set("backgroundContainerTransform", Add<Transform>("Cells", grid))
                .Set("itemContainerTransform", Add<Transform>("Items", grid))
                .Set("colorScheme", data.tierColors);
            var light = Add<Light>("Grid Light", parent);
            light.gameObject.SetActive(false);
            return Add<GridEndGameController>("Grid End Game", parent)
                .Set("cameraOverlay", Add<Camera>("Overlay Camera", parent))
                .Set("directionLight", light)
                .Set("canvasCamera", Add<Canvas>("Grid Canvas").GetComponent<RectTransform>())
                .Set("inventoryGrid", grid);
        }

        /// <summary>
        /// A column of labelled buttons that the gamepad steps through (up and down) and presses
        /// (Select); a pressed button calls its actions in order.
        /// </summary>
        private static Transform Buttons(Component parent, params (string label, UnityAction[] actions)[] buttons)
        {
            var group = Add<UISupportController>("Buttons", parent);
            foreach (var (label, actions) in buttons)
            {
                var button = Add<FlatFrameButton>(label, group);
                var text = Add<TextMeshProUGUI>("Label", button);
                text.text = label;
                foreach (var action in actions)
                {
                    button.OnClick.AddPersistentListener(action);
                }
                button.Set("highlight", Add<Image>("Highlight", button)).Set("text", text).Set("_feedbacks", ScaleFeedbacks(button));
            }
            return group.transform;
        }
    }
}
