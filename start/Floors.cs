using DamageNumbersPro;
using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using SCPE;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using static GameStart.GameScenes;

namespace GameStart
{
    /// <summary>
    /// The run's parts of the "Game" scene: the inventory's gamepad parts (the shop's movement, the drag on the board, the context menu),
    /// the level-up's texts, the floor's props, the HUD's gold, level-up points, floor timer and
    /// danger overlay, and the damage numbers over enemies and the hero.
    /// </summary>
    public static partial class GameScene
    {
        private static void Floors(GameData data, Component canvas)
        {
            AddTo<ShopMovement>(Object.FindObjectOfType<UIShopPresenter>(true).gameObject);
            // The camera looks down on the floor and the board, where the run's camera angle has it
            // (the virtual cameras move nothing); the gamepad drags items on the hero's board, and
            // steps through an item's context menu.
            Camera.main.transform.SetPositionAndRotation(data.cameraAngles[0].followOffset, Quaternion.Euler(data.cameraAngles[0].cameraRotation));
            Object.FindObjectOfType<InventoryDragDropManager3D>()
                .Set("managedInventoryGrids", new System.Collections.Generic.List<InventoryGrid> { Object.FindObjectOfType<SuperInventoryGrid>(true) });
            Add<InventoryContextMenuMovement>("Inventory Context Menu Movement");
            Object.FindObjectOfType<PlacementGhosting>().Set("ghostingSuccess", GameData.Material()).Set("ghostingFailure", GameData.Material());

            // The level-up's texts, and its finish feedback closing it once played.
            var levelUpController = Object.FindObjectOfType<InventoryLevelUpController>(true);
            levelUpController.Set("txtLevelUpTitle", Add<TextMeshProUGUI>("Level Up Title", levelUpController))
                .Set("txtLevelUpInfo", Add<TextMeshProUGUI>("Level Up Info", levelUpController));
            System.Array.Find(Object.FindObjectsOfType<MMF_Player>(true), feedback => feedback.name == "Finish Level Up Feedback")
                .Events.OnComplete.AddPersistentListener(levelUpController.CleanUpAndFinish);

            // The floor's props: the crate scattered, what broken props leave under their loot ray,
            // the chest's collider and the marker where it falls.
            Object.FindObjectOfType<SpawnPropManager>().Set("_data", data.floorProps);
            Object.FindObjectOfType<BreakablePropManager>().Set("_breakPropManifest", data.breakPieces).Set("lootRayPrefab", GameData.Prefab("Loot Ray"));
            Object.FindObjectOfType<ChestSpawner>().Set("chestColliderPrefab", GameData.Prefab("Chest Collider")).Set("chestIndicatorPrefab", GameData.Prefab("Chest Marker"));

            // The HUD: gold and level-up points beside the bars, the floor's time left, and the
            // danger overlay on the run's volume.
            var stats = Object.FindObjectOfType<UIDisplayStats>(true);
            var levelUp = Add<TextMeshProUGUI>("Level Up", stats);
            levelUp.text = "Level up";
            stats.Set("txtGold", Add<TextMeshProUGUI>("Gold", stats))
                .Set("txtLevelUp", levelUp)
                .Set("txtLevelUpStat", Add<TextMeshProUGUI>("Level Up Points", stats))
                .Set("feedbackLevelUp", Add<MMFeedbacks>("Level Up Feedback", stats));
            var hud = Object.FindObjectOfType<UIHUD>(true);
            Add<UIElapsedTime>("Floor Timer", hud).Set("text", Add<TextMeshProUGUI>("Time", hud));
            var dangerVolume = Add<Volume>("Danger Volume");
            dangerVolume.profile = GameData.Profile(typeof(Danger));
            Add<UIDanger>("Danger", hud).Set("_targetVolume", dangerVolume).Set("enableDangerOverlay", true);

            // Damage numbers: the hits on enemies, and the heals, dodges and nullified hits on the hero.
            var numbers = Add<DamageNumberManager>("DamageNumberManager");
            numbers.rootTransform = Add<Transform>("Damage Numbers", numbers);
            numbers.defaultDamageNumber = Prefab<DamageNumber>("Damage Number");
            numbers.missTextNumber = Prefab<DamageNumber>("Miss Text");
            numbers.dodgeTextNumber = Prefab<DamageNumber>("Dodge Text");
            numbers.retaliateTextNumber = Prefab<DamageNumber>("Retaliate Text");
            Object.FindObjectOfType<PlayerDamageNumber>()
                .Set("healthNumber", Prefab<DamageNumber>("Health Number"))
                .Set("dodgedText", Prefab<DamageNumber>("Dodged Text"))
                .Set("nullifiedNumber", Prefab<DamageNumber>("Nullified Number"));
        }
    }
}
