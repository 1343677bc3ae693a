using System.Collections.Generic;
using System.Linq;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GameStart.GameScenes;

namespace GameStart
{
    /// <summary>
    /// The start area's character select: a slot for each archetype where the hero can walk, the
    /// controller that drives the choice, and the screens it shows on the area's canvas (the class
    /// menu and its info panel, the starting selection with its weapon and difficulty panels, the
    /// upgrade table, the hero's action prompt, the name over a slot and the key guide). Blank art.
    /// </summary>
    public static partial class GameScene
    {
        /// <summary>Where the slots stand: the first archetype's on the left, the second's on the right.</summary>
        private static readonly Vector3[] SlotPositions = { new Vector3(-3f, 0f, 0f), new Vector3(3f, 0f, 0f) };

        /// <summary>
        /// The scene's parts of the selection: what puts the starting weapon on the hero's board,
        /// and the controller map that the action prompt's icon reads.
        /// </summary>
        private static void CharacterSelectScene(GameData data)
        {
            Add<InventoryGridHelper>("InventoryGridHelper")
                .Set("inventoryGrid", Object.FindObjectOfType<SuperInventoryGrid>(true))
                .Set("inventoryItemManifest", data.itemManifest);
            Add<ControllerMapManager>("ControllerMapManager").Set("controllerMaps", new List<ControllerMap>());
        }

        /// <summary>
        /// The character select in the start area's map, its screens on the map's own canvas (made
        /// before the controller, which hides them as it starts).
        /// </summary>
        private static CharacterSelectController CharacterSelect(Transform area, GameData data)
        {
            var canvas = Add<Canvas>("Character Select Canvas", area);
            var classMenu = ClassMenu(canvas);
            var infoPanel = InfoPanel<UICharacterInfoPanel>("Class Info", canvas, data);
            var selection = StartingSelection(canvas, data);
            var upgrades = UpgradeTable(canvas, data);
            var heroAction = Add<UIHeroAction>("Hero Action", canvas);
            heroAction.Set("currentIcon", Add<Image>("Icon", heroAction))
                .Set("currentCanvasGroup", AddTo<CanvasGroup>(heroAction.gameObject))
                .Set("text", Add<TextMeshProUGUI>("Text", heroAction));
            var root = Add<RectTransform>("Names", canvas);

            var select = Add<CharacterSelectController>("Character Select", area);
            var slots = data.characterManifest.archetypes.Select((archetype, i) => Slot(archetype, SlotPositions[i], area)).ToList();
            var navigation = slots.Select((slot, i) => new CharacterSelectSlotNavigation
            {
                slotData = slot,
                left = i > 0 ? slots[i - 1] : null,
                right = i < slots.Count - 1 ? slots[i + 1] : null
            }).ToList();
            return select.Set("cameraLookatTransform", Add<Transform>("Camera Look At", area))
                .Set("characterSlotDatas", navigation)
                .Set("characterClassMenu", classMenu)
                .Set("characterInfoPanel", infoPanel)
                .Set("characterInfoPrefab", CharacterNamePrefab())
                .Set("keyGuidePrefab", KeyGuidePrefab())
                .Set("uiUpgradeCharacter", upgrades)
                .Set("heroAction", heroAction)
                .Set("_rectTransform", root)
                .Set("startingSelection", selection)
                .Set("feedbackFocus", Add<MMF_Player>("Focus Feedback", select))
                .Set("feedbackConfirm", Add<MMF_Player>("Confirm Feedback", select))
                .Set("difficultyManifest", data.difficultyManifest);
        }

        /// <summary>
        /// An archetype's slot: its spotlight (a spot and a point light), its lock material, and a
        /// trigger two units wide around it that the hero walks into.
        /// </summary>
        private static CharacterSelectSlot Slot(CharacterArchetypeData archetype, Vector3 position, Transform area)
        {
            var slot = Add<CharacterSelectSlot>("Slot " + (int)archetype.archetypeID, area);
            slot.transform.localPosition = position;
            var trigger = AddTo<BoxCollider>(slot.gameObject);
            trigger.isTrigger = true;
            trigger.center = new Vector3(0f, 1f, 0f);
            trigger.size = new Vector3(2f, 2f, 2f);
            var spotlight = EngineLoop.Prefab("Slot Spotlight");
            Add<Light>("Spot", spotlight.transform).type = LightType.Spot;
            Add<Light>("Point", spotlight.transform).type = LightType.Point;
            return slot.Set("archetypeData", archetype)
                .Set("spotLightPrefab", spotlight)
                .Set("lightHeight", 4f)
                .Set("lockMaterial", GameData.Material());
        }

        /// <summary>
        /// The class menu: the archetype's name and a button for each of its classes (a prefab with
        /// its label, controller highlight and scale feedback), which the pad steps through.
        /// </summary>
        private static UICharacterClassMenu ClassMenu(Component canvas)
        {
            var menu = Add<UICharacterClassMenu>("Class Menu", canvas);
            var classes = Add<VerticalLayoutGroup>("Classes", menu).transform;
            var button = EngineLoop.Prefab("Class Button");
            AddTo<RectTransform>(button);
            var uber = AddTo<UberButton>(button);
            AddTo<CustomHighlight>(button).Set("highlightUsingController", Add<Image>("Controller Highlight", uber).gameObject);
            uber.Set("button", AddTo<Button>(button)).Set("text", Add<TextMeshProUGUI>("Text", uber));
            ScaleFeedbacks(uber);
            AddTo<UICharacterClassMenuMovent>(menu.gameObject)
                .Set("contentContainer", classes)
                .Set("timeDelayMovementNormal", 0.2f)
                .Set("timeDelayHoldMovent", 0.1f)
                .Set("holdTimeline", 0.5f);
            return menu.Set("txtArchetypeName", Add<TextMeshProUGUI>("Archetype Name", menu))
                .Set("contentContainer", classes)
                .Set("buttonPrefab", uber)
                .Set("canvasGroup", AddTo<CanvasGroup>(menu.gameObject))
                .Set("timeDelayDoAction", 0.2f);
        }

        /// <summary>
        /// An info panel of type T (a class's perks, or a difficulty's modifiers): its title and
        /// its lines, each a prefab text.
        /// </summary>
        private static T InfoPanel<T>(string name, Component parent, GameData data) where T : UICharacterInfoPanel
        {
            var panel = Add<T>(name, parent);
            var line = EngineLoop.Prefab(name + " Line");
            AddTo<RectTransform>(line);
            AddTo<TextMeshProUGUI>(line);
            return panel.Set("canvasGroup", AddTo<CanvasGroup>(panel.gameObject))
                .Set("contentTransform", Add<VerticalLayoutGroup>("Lines", panel).transform)
                .Set("textTitle", Add<TextMeshProUGUI>("Title", panel))
                .Set("descriptionLinePrefab", line)
                .Set("styleManifest", Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest"))
                .Set("colorScheme", data.tierColors)
                .Set("_difficultyManifest", data.difficultyManifest);
        }

        /// <summary>
        /// The starting selection: the class's title row, the weapon row and the difficulty row,
        /// the confirm button, the weapon panel (a prefab for each weapon and the weapon's
        /// tooltip) and the difficulty panel (a button for each difficulty and its info panel).
        /// </summary>
        private static UIStartingSelection StartingSelection(Component canvas, GameData data)
        {
            var selection = Add<UIStartingSelection>("Starting Selection", canvas);
            var rows = new[] { StartingButtonType.CharacterClass, StartingButtonType.Weapon, StartingButtonType.Difficulty }
                .Select(type => StartingRow(type, selection)).ToList();
            var confirm = Add<Button>("Confirm", selection);
            Add<TextMeshProUGUI>("Label", confirm).text = "Confirm";
            var controller = AddTo<UIStartingSelectionController>(selection.gameObject);
            return selection.Set("canvasGroup", AddTo<CanvasGroup>(selection.gameObject))
                .Set("listButton", rows)
                .Set("buttonConfirmed", confirm)
                .Set("buttonConfirmedHandlePointer", AddTo<UIHandlePointer>(confirm.gameObject))
                .Set("_difficultyPanel", DifficultyPanel(selection, data))
                .Set("_uiStartingItemPanel", WeaponPanel(selection, canvas, data))
                .Set("_controller", controller)
                .Set("_itemManifest", data.itemManifest)
                .Set("maxWidth", 600f);
        }

        /// <summary>
        /// A row of the starting selection: its title, its icon with its glow and label, and its
        /// effect.
        /// </summary>
        private static StartingButton StartingRow(StartingButtonType type, Component selection)
        {
            var row = Add<StartingButton>(type + " Row", selection);
            var icon = Add<RectTransform>("Icon Object", row);
            var effect = Add<UIParticleEffect>("Effect", row);
            Add<ParticleSystem>("Particles", effect);
            return row.Set("buttonType", type)
                .Set("title", Add<TextMeshProUGUI>("Title", row))
                .Set("iconObject", icon.gameObject)
                .Set("icon", Add<Image>("Icon", icon))
                .Set("glow", Add<Image>("Glow", icon))
                .Set("iconText", Add<TextMeshProUGUI>("Label", icon))
                .Set("iconNone", Sprite.Create(null, new Rect(0f, 0f, 64f, 64f), Vector2.zero))
                .Set("_effect", effect);
        }

        /// <summary>
        /// The weapon panel: its title, the highlighted weapon's name, a row of weapon buttons (a
        /// prefab with its image, lock and none overlays) and the highlighted weapon's tooltip.
        /// </summary>
        private static UIStartingItemPanel WeaponPanel(Component selection, Component canvas, GameData data)
        {
            var panel = Add<UIStartingItemPanel>("Weapon Panel", selection);
            AddTo<UIStartingItemPanelController>(panel.gameObject);
            var item = EngineLoop.Prefab("Starting Weapon");
            AddTo<RectTransform>(item);
            var weapon = AddTo<StartingItem>(item);
            weapon.Set("button", AddTo<Button>(item))
                .Set("image", Add<Image>("Image", weapon))
                .Set("lockItem", Add<RectTransform>("Locked", weapon).gameObject)
                .Set("unlockItem", Add<RectTransform>("Unlocked", weapon).gameObject)
                .Set("imageLockItem", Add<Image>("Locked Image", weapon))
                .Set("noneItem", Add<RectTransform>("None", weapon).gameObject);
            var tooltip = ItemInfo<UIStartingItemInfor>(canvas, data, "Starting Weapon Info");
            tooltip.GetComponent<CanvasGroup>().interactable = false;
            return panel.Set("canvasGroup", AddTo<CanvasGroup>(panel.gameObject))
                .Set("title", Add<TextMeshProUGUI>("Title", panel))
                .Set("itemName", Add<TextMeshProUGUI>("Weapon Name", panel))
                .Set("contentTransform", Add<HorizontalLayoutGroup>("Weapons", panel).transform)
                .Set("startingItemPrefab", weapon)
                .Set("rectDiv", Add<RectTransform>("Div", panel))
                .Set("tooltip", tooltip)
                .Set("maxWidth", 600f);
        }

        /// <summary>
        /// The difficulty panel: the character's name, a button for each difficulty in the order
        /// of their ids (label, icon, lock icon and highlight) and the hovered one's info panel.
        /// </summary>
        private static UIDifficultyPanel DifficultyPanel(Component selection, GameData data)
        {
            var panel = Add<UIDifficultyPanel>("Difficulty Panel", selection);
            var buttons = new List<DifficultyButton>();
            foreach (var difficulty in data.difficultyManifest.levels[0].difficulties)
            {
                var button = Add<DifficultyUberButton>("Difficulty " + difficulty.name, panel);
                var icon = Add<Image>("Icon", button);
                buttons.Add(new DifficultyButton
                {
                    difficultyID = difficulty.difficultyID,
                    button = button.Set("text", Add<TextMeshProUGUI>("Text", button))
                        .Set("button", AddTo<Button>(button.gameObject))
                        .Set("iconButton", icon)
                        .Set("iconButtonRectTransform", icon.GetComponent<RectTransform>())
                        .Set("iconButtonLock", Add<Image>("Lock", button))
                        .Set("highlight", Add<Image>("Highlight", button))
                });
            }
            var info = InfoPanel<UIDifficultyInfoPanel>("Difficulty Info", panel, data);
            return panel.Set("txtArchetypeName", Add<TextMeshProUGUI>("Character Name", panel))
                .Set("canvasGroup", AddTo<CanvasGroup>(panel.gameObject))
                .Set("_listButtons", buttons)
                .Set("_controller", AddTo<UIDifficultyPanelController>(panel.gameObject))
                .Set("_infoPanel", info);
        }

        /// <summary>
        /// The upgrade table: a row for each upgrade (a prefab with its name, description, price,
        /// next rank, level pips and upgrade button), the back and refund buttons with the refund's
        /// price, in a scroll view.
        /// </summary>
        private static UIUpgradeCharacter UpgradeTable(Component canvas, GameData data)
        {
            var table = Add<UIUpgradeCharacter>("Upgrade Table", canvas);
            var root = Add<RectTransform>("Root", table);
            var container = Add<ScrollRect>("Container", root);
            var content = Add<GridLayoutGroup>("Upgrades", container);
            var back = Add<UIHandlePointer>("Back", root);
            Add<TextMeshProUGUI>("Label", back).text = "Back";
            var refund = Add<UIHandlePointer>("Refund", root);
            Add<TextMeshProUGUI>("Label", refund).text = "Refund";
            AddTo<UIUpgradeCharacterController>(table.gameObject).Set("timeDelayMove", 0.2f);
            return table.Set("_rootTransform", root)
                .Set("canvasGroup", AddTo<CanvasGroup>(table.gameObject))
                .Set("container", container.GetComponent<RectTransform>())
                .Set("passiveItemPrefab", UpgradeRowPrefab())
                .Set("contentContainer", content.GetComponent<RectTransform>())
                .Set("buttonBack", AddTo<Button>(back.gameObject))
                .Set("buttonRefund", AddTo<Button>(refund.gameObject))
                .Set("textPrice", Add<TextMeshProUGUI>("Price", refund))
                .Set("iconPrice", Add<Image>("Currency", refund))
                .Set("_passiveDataManifest", data.passiveManifest)
                .Set("feedbacksRefundButton", Add<MMFeedbacks>("Refund Feedback", refund))
                .Set("_gridContent", content)
                .Set("scrollRect", container)
                .Set("_scrollBarController", Add<UIScrollBarController>("Scroll Bar", container));
        }

        /// <summary>
        /// An upgrade's row: its name, description, price and next rank, a pip for each level (a
        /// prefab whose background shows it is on), its upgrade button and feedbacks.
        /// </summary>
        private static UIPassiveItem UpgradeRowPrefab()
        {
            var go = EngineLoop.Prefab("Upgrade Row");
            AddTo<RectTransform>(go);
            var row = AddTo<UIPassiveItem>(go);
            var pip = EngineLoop.Prefab("Upgrade Level");
            AddTo<RectTransform>(pip);
            AddTo<UIUpgradeLevel>(pip).Set("background", Add<Image>("On", pip.transform));
            return row.Set("textName", Add<TextMeshProUGUI>("Name", row))
                .Set("textDes", Add<TextMeshProUGUI>("Description", row))
                .Set("textPrice", Add<TextMeshProUGUI>("Price", row))
                .Set("textNextRank", Add<TextMeshProUGUI>("Next Rank", row))
                .Set("upgradeLevelPrefab", pip.GetComponent<UIUpgradeLevel>())
                .Set("upgradeLevelContainer", Add<HorizontalLayoutGroup>("Levels", row).transform)
                .Set("upgradeButton", Add<Button>("Upgrade", row))
                .Set("_handlePointer", AddTo<UIHandlePointer>(go))
                .Set("feedbackUpgradeButton", Add<MMFeedbacks>("Upgrade Feedback", row))
                .Set("feedbackUpgradeLevel", Add<MMFeedbacks>("Level Feedback", row))
                .Set("icon", Add<Image>("Icon", row));
        }

        /// <summary>The name shown over a slot: a text, shaking as it shows.</summary>
        private static UICharacterInfo CharacterNamePrefab()
        {
            var go = EngineLoop.Prefab("Character Name");
            AddTo<RectTransform>(go);
            return AddTo<UICharacterInfo>(go)
                .Set("txtCharacterName", Add<TextMeshProUGUI>("Name", go.transform))
                .Set("shaker", AddTo<MMShaker>(go));
        }

        /// <summary>The key guide shown over the start area on the first visits.</summary>
        private static UIKeyGuideController KeyGuidePrefab()
        {
            var go = EngineLoop.Prefab("Key Guide");
            AddTo<RectTransform>(go);
            return AddTo<UIKeyGuideController>(go);
        }
    }
}
