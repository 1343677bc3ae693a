using System.Collections.Generic;
using Cinemachine;
using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using static GameStart.GameScenes;

namespace GameStart
{
    /// <summary>
    /// The start area's stations, each a trigger area the hero walks into: the monolith with the
    /// quest screen, the statue and its seal, the armory's door and gate, the tower gate with its
    /// entrance panel; and the armory room's table and exit gate. Positions are on the area's
    /// ground, x to the right and z up the screen; the hero appears at the slot of the archetype
    /// chosen, (-3, 0, 0) for the first and (3, 0, 0) for the second, and each station is straight
    /// on from one of them.
    /// </summary>
    public static partial class GameScene
    {
        private static readonly Vector3 MonolithPosition = new Vector3(-9f, 0f, 0f);
        private static readonly Vector3 TowerGatePosition = new Vector3(-3f, 0f, 12f);
        private static readonly Vector3 StatuePosition = new Vector3(9f, 0f, 0f);
        private static readonly Vector3 ArmoryGatePosition = new Vector3(3f, 0f, 33f);

        /// <summary>
        /// In the armory room, whose origin is the start area manager's offset (12, 0, 43.75): the
        /// table (the hero stands at it to see the armory's screen), straight on from the gate, and
        /// the exit gate behind the door the hero came in by.
        /// </summary>
        private static readonly Vector3 ArmoryTablePosition = new Vector3(-9f, 0f, -1.75f);
        private static readonly Vector3 ArmoryExitPosition = new Vector3(-9f, 0f, -13.75f);

        /// <summary>
        /// The stations in the start area's map, their screens on its canvas, and those the
        /// character select is handed.
        /// </summary>
        private static void Stations(Transform area, CharacterSelectController select)
        {
            var canvas = Add<Canvas>("Start Area Canvas", area);
            var raycaster = AddTo<GraphicRaycaster>(canvas.gameObject);
            var monolith = Monolith(area);
            var statue = Statue(area, raycaster);
            Gate("Armory Gate", area, true);
            Trigger(area.GetComponentInChildren<ArmoryRoomController>(true), ArmoryGatePosition, new Vector3(4f, 2f, 1f));
            TowerGate(area, canvas);
            select.Set("monolithController", monolith)
                .Set("uiQuest", Quests(canvas))
                .Set("statueSealManager", statue)
                .Set("statueSealController", statue.GetComponentInChildren<StatueSealController>(true))
                .Set("statueController", statue.GetComponentInChildren<StatueController>(true))
                .Set("armoryDoorManager", ArmoryDoor(area, raycaster));
        }

        /// <summary>
        /// A box-collider trigger of the given size standing on the ground at position, on the
        /// station's own object, which gets the hero's trigger contacts.
        /// </summary>
        private static T Trigger<T>(T station, Vector3 position, Vector3 size) where T : Component
        {
            station.transform.localPosition = position;
            var box = AddTo<BoxCollider>(station.gameObject);
            box.isTrigger = true;
            box.center = new Vector3(0f, size.y * 0.5f, 0f);
            box.size = size;
            return station;
        }

        /// <summary>
        /// The monolith: its stone, whose shader runs until the quest screen is first opened, and
        /// the feedbacks of walking in and out.
        /// </summary>
        private static MonolithController Monolith(Transform area)
        {
            var monolith = Trigger(Add<MonolithController>("Monolith", area), MonolithPosition, new Vector3(2f, 2f, 2f));
            var stone = GameData.Mesh("Stone", monolith);
            var shader = AddTo<ShaderController>(stone).Set("targetRenderer", stone.GetComponent<MeshRenderer>());
            shader.enabled = false;
            return monolith.Set("feedbackEnter", Add<MMFeedbacks>("Enter Feedback", monolith))
                .Set("feedbackExit", Add<MMFeedbacks>("Exit Feedback", monolith))
                .Set("shaderController", shader);
        }

        /// <summary>
        /// The quest screen, closed: its category tabs (Characters, Artifacts, General, All), a grid
        /// of one row of two quest slots, the completion share, the detail of the quest under the
        /// cursor (name, description, progress rows, reward) and the back button.
        /// </summary>
        private static UIQuest Quests(Canvas canvas)
        {
            var quests = Add<UIQuest>("UI Quest", canvas);
            AddTo<UIScrollBarController>(quests.gameObject);
            var controller = AddTo<UIQuestController>(quests.gameObject);
            var overlay = Add<Image>("Overlay", quests);
            var root = Add<RectTransform>("Root", quests);
            var container = Add<RectTransform>("Container", root);
            var scroll = Add<ScrollRect>("Scroll", container);
            var content = Add<GridLayoutGroup>("Content", scroll);
            content.cellSize = new Vector2(100f, 100f);
            content.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 100f);
            scroll.Set("m_Content", content.GetComponent<RectTransform>());

            var tabs = Add<UIListQuestCategoryTab>("Tabs", root);
            var buttons = new List<UIButtonTypeItemList>();
            foreach (var category in new[] { UIQuestCategory.Characters, UIQuestCategory.Artifacts, UIQuestCategory.General, UIQuestCategory.All })
            {
                var tab = Add<UIButtonQuestCategory>(category + " Tab", tabs);
                AddTo<UIHandlePointer>(tab.gameObject);
                var label = Add<TextMeshProUGUI>("Label", tab);
                label.text = category.ToString();
                buttons.Add(tab.Set("questCategory", category).Set("_button", AddTo<Button>(tab.gameObject))
                    .Set("text", label).Set("hover", Add<Image>("Hover", tab)));
            }
            tabs.Set("_listButton", buttons).Set("colorSelect", Color.white).Set("colorUnSelect", Color.gray);

            var back = Add<Button>("Back Button", root);
            AddTo<CustomHighlight>(back.gameObject).Set("highlightUsingController", Add<Image>("Highlight", back).gameObject);
            Add<TextMeshProUGUI>("Label", back).text = "Back";
            controller.Set("_handlePointerBackButton", AddTo<UIHandlePointer>(back.gameObject)).Set("listQuestCategoryTab", tabs);

            return quests.Set("_rootTransform", root)
                .Set("canvasGroup", AddTo<CanvasGroup>(root.gameObject))
                .Set("questItemPrefab", QuestItemPrefab())
                .Set("uiInforQuest", QuestDetail(root))
                .Set("contentTransform", content.transform)
                .Set("scrollRect", scroll)
                .Set("listQuestCategoryTab", tabs)
                .Set("numberRowQuest", 1)
                .Set("numberMaxRowQuest", 1)
                .Set("btnBack", back)
                .Set("completionScheduleValue", Add<TextMeshProUGUI>("Completion", root))
                .Set("container", container)
                .Set("bgOverlay", overlay.gameObject);
        }

        /// <summary>
        /// A quest's slot in the grid: its icon, greyed once done, the lock of a quest still
        /// waiting for another, the hover and the glow, green once done.
        /// </summary>
        private static UIQuestItem QuestItemPrefab()
        {
            var item = Prefab<UIQuestItem>("Quest Item");
            AddTo<RectTransform>(item.gameObject);
            return item.Set("iconQuest", Add<Image>("Icon", item))
                .Set("iconLock", Add<Image>("Lock", item))
                .Set("hover", Add<Image>("Hover", item))
                .Set("glow", Add<Image>("Glow", item))
                .Set("grayScale", GameData.Material())
                .Set("normalColor", Color.white)
                .Set("completedColor", Color.green);
        }

        /// <summary>
        /// The quest detail: name, description, a progress row per condition (its label, count and
        /// bar) and the reward.
        /// </summary>
        private static UIInforQuest QuestDetail(Component root)
        {
            var detail = Add<UIInforQuest>("Quest Detail", root);
            var row = Prefab<UIProgressQuest>("Progress Quest");
            AddTo<RectTransform>(row.gameObject);
            var bar = Add<RectTransform>("Bar", row);
            row.Set("progressQuestText", Add<TextMeshProUGUI>("Label", row))
                .Set("progressQuestValue", Add<TextMeshProUGUI>("Value", row))
                .Set("imageProgress", bar.gameObject)
                .Set("fillProgressQuest", Add<Image>("Fill", bar))
                .Set("_layoutElement", AddTo<LayoutElement>(row.gameObject));
            var reward = Add<RectTransform>("Reward", detail);
            return detail.Set("canvasGroup", AddTo<CanvasGroup>(detail.gameObject))
                .Set("nameQuest", Add<TextMeshProUGUI>("Name", detail))
                .Set("descriptionQuest", Add<TextMeshProUGUI>("Description", detail))
                .Set("rewardQuest", Add<TextMeshProUGUI>("Reward", reward))
                .Set("rectTransformRewardQuest", reward)
                .Set("uiProgressQuestPrefabs", row)
                .Set("uiProgressQuestContain", Add<VerticalLayoutGroup>("Progress", detail).transform)
                .Set("styleManifest", Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest"));
        }

        /// <summary>
        /// The statue and its seal at one place: the seal stands until the statue is unlocked, then
        /// breaks (its crack, the chain's, the ground's dissolve, the candles and the statue's
        /// light) while a camera looks on. Each of the two is a trigger the hero walks into.
        /// </summary>
        private static StatueSealManager Statue(Transform area, GraphicRaycaster raycaster)
        {
            var manager = Add<StatueSealManager>("Statue Seal Manager", area);
            manager.transform.localPosition = StatuePosition;
            var statue = Trigger(Add<StatueController>("Statue", manager), Vector3.zero, new Vector3(2f, 2f, 2f));
            AddTo<MeshFilter>(statue.gameObject).sharedMesh = new Mesh();
            AddTo<MeshRenderer>(statue.gameObject).sharedMaterial = GameData.Material();
            var seal = Trigger(Add<StatueSealController>("Statue Seal", manager), Vector3.zero, new Vector3(2f, 2f, 2f));
            GameData.Mesh("Seal", seal);
            var sealBreak = GameData.Mesh("Seal Break", manager);
            var chainBreak = GameData.Mesh("Chain Seal Break", manager);
            var candles = Add<Transform>("Candle Light", manager);
            Add<ParticleSystem>("Flame", candles);
            var light = Add<Transform>("Statue Light", manager);
            Add<ParticleSystem>("Particles", light);
            var camera = Add<CinemachineVirtualCamera>("Statue Camera", manager);
            camera.enabled = false;
            return manager.Set("statueObject", statue.gameObject)
                .Set("statueSealObject", seal.gameObject)
                .Set("statueSealBreakObject", sealBreak)
                .Set("statueChainSealBreakObject", chainBreak)
                .Set("sealGround", GameData.Mesh("Seal Ground", manager))
                .Set("candleLight", candles.gameObject)
                .Set("cameraMoveFeedBack", Add<MMF_Player>("Camera Move Feedback", manager))
                .Set("virtualCamera", camera)
                .Set("startPosition", Add<Transform>("Camera Start", manager))
                .Set("sFXSealCrack", Sound("Seal Crack"))
                .Set("sFXSealBreak", Sound("Seal Break"))
                .Set("statueParticle", light.gameObject)
                .Set("graphicRaycaster", raycaster)
                .Set("sealBreakMesh", sealBreak.GetComponent<MeshRenderer>())
                .Set("chainSealBreakMesh", chainBreak.GetComponent<MeshRenderer>())
                .Set("timeStartSealVFX", 0.5f)
                .Set("statueBreakShakeRotation", new StatueSealManager.StatueBreakShakeRotation { duration = 0.5f, strength = 5f, vibrato = 10, randomness = 90f, fadeOut = true })
                .Set("sealCrackedFrame", 10f).Set("sealCrackedDuration", 0.5f)
                .Set("durationStopBetweenCrackAndBreak", 0.2f)
                .Set("sealBreakMaxFrame", 30f).Set("sealBreakDuration", 0.5f)
                .Set("frameStartParticleVFX", 5f)
                .Set("targetSealEmission", 1f).Set("sealDisableEmissionDuration", 0.5f)
                .Set("chainSealBreakMaxFrame", 30f).Set("chainSealCrackFrame", 10f)
                .Set("chainSealCrackDuration", 0.5f).Set("chainSealBreakDuration", 0.5f)
                .Set("statueDissolveDuration", 0.5f);
        }

        /// <summary>
        /// The armory's door by its gate, shut: its two leaves, which open (the right one swings a
        /// quarter turn) with its light beam and lamps while a camera looks on, the first time the
        /// armory calls after a run.
        /// </summary>
        private static ArmoryDoorManager ArmoryDoor(Transform area, GraphicRaycaster raycaster)
        {
            var door = Add<ArmoryDoorManager>("Armory Door", area);
            door.transform.localPosition = ArmoryGatePosition + new Vector3(0f, 0f, 0.5f);
            var lamps = Add<Light>("Door Lamps", door);
            Add<ParticleSystem>("Sparks", lamps);
            var camera = Add<CinemachineVirtualCamera>("Armory Camera", door);
            camera.enabled = false;
            var beam = Add<VLB.VolumetricLightBeamSD>("Door Beam", door);
            beam.gameObject.SetActive(false);
            return door.Set("doorLeft", GameData.Mesh("Door Left", door).transform)
                .Set("doorRight", GameData.Mesh("Door Right", door).transform)
                .Set("vFXDoor", new List<GameObject> { lamps.gameObject })
                .Set("doorLeftDefaultTransform", new float3x3 { c0 = new float3(-1f, 0f, 0f), c1 = float3.zero, c2 = new float3(1f, 1f, 1f) })
                .Set("doorRightDefaultTransform", new float3x3 { c0 = new float3(1f, 0f, 0f), c1 = new float3(0f, 90f, 0f), c2 = new float3(1f, 1f, 1f) })
                .Set("lightVFXDoor", beam)
                .Set("graphicRaycaster", raycaster)
                .Set("cameraMoveFeedBack", Add<MMF_Player>("Camera Move Feedback", door))
                .Set("virtualCamera", camera)
                .Set("startPosition", Add<Transform>("Camera Start", door))
                .Set("timeStartVFX", 0.5f)
                .Set("doorOpenDuration", 1f)
                .Set("targetLightIntensity", 1f)
                .Set("doorSfx", Sound("Armory Door"));
        }

        /// <summary>
        /// The tower gate and its entrance panel on the canvas, hidden until the hero walks in: the
        /// button's icon and the panel's label.
        /// </summary>
        private static void TowerGate(Transform area, Canvas canvas)
        {
            var gate = Trigger(Add<TowerGateController>("Tower Gate", area), TowerGatePosition, new Vector3(4f, 2f, 2f));
            var panel = Add<UiEntranceFloor>("Entrance Floor", canvas);
            Add<TextMeshProUGUI>("Label", panel).text = "Enter the tower";
            panel.Set("currentIcon", Add<Image>("Icon", panel)).Set("canvasGroup", AddTo<CanvasGroup>(panel.gameObject));
            gate.Set("entranceFloor", panel).Set("meshFilter", GameData.Mesh("Frame", gate).GetComponent<MeshFilter>());
        }

        /// <summary>
        /// The armory room's table, a trigger whose prompt opens the armory's screen, where the hero
        /// stands while seeing it, and its exit gate.
        /// </summary>
        private static void ArmoryRoomStations(ViewArmoryController room)
        {
            var table = AddTo<BoxCollider>(room.gameObject);
            table.isTrigger = true;
            table.center = ArmoryTablePosition + new Vector3(0f, 1f, 0f);
            table.size = new Vector3(4f, 2f, 2f);
            room.transform.Find("Hero At Table").localPosition = ArmoryTablePosition;
            Trigger(room.GetComponentInChildren<ArmoryRoomController>(true), ArmoryExitPosition, new Vector3(4f, 2f, 1f));
        }

        /// <summary>
        /// The armory screen's gamepad steering: the highlight on the grid, the pages and the lists.
        /// </summary>
        private static void ArmoryPad(UIArmoryRoomManagementScreen screen, ArmoryShopGrid grid)
        {
            AddTo<UIArmoryRoomController>(screen.gameObject)
                .Set("armoryGrid", grid)
                .Set("_changeTypeItemList", screen.GetComponentInChildren<UIChangeTypeItemList>(true))
                .Set("_page", screen.GetComponentInChildren<UIPage>(true));
        }

        /// <summary>A sound: one blank clip.</summary>
        private static AudioBundle Sound(string name) => Asset<AudioBundle>(bundle => bundle.audioClips.Add(new AudioClip { name = name }));
    }
}
