/*
 * Shows one shop item as a 3D model in a shop slot and wires it to hover, click, lock and tooltip
 * behaviour. SetItem spawns the item's prefab, adds tooltip components and colliders to its
 * children, measures mesh bounds to place a tooltip anchor and a light anchor, retunes particle
 * systems, then sets the price and rarity VFX. Awake must run before SetItem, because SetItem
 * calls SetLock, which reads the game state provider that Awake resolves. Hover drives an emission
 * tween on a private material copy and the light through abm, clicks buy or toggle the lock, and
 * Update bobs the model along a curve.
 */
using NORDEVEX;
using DG.Tweening;
using I2.Loc;
using MoreMountains.Feedbacks;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIShopItem3D : MonoBehaviour
    {

        /// <summary>
        /// Local offset of the object that GetPositionShowToolTip starts from. SetItem creates that
        /// object under the item container's parent.
        /// </summary>
        [SerializeField]
        private Vector3 positionShowToolTip = new Vector3(0.275f, 1.05f, 0.275f);
        /// <summary>
        /// Base scale for weapon models. InstantiateItemPrefab multiplies each axis by the item
        /// data's scale, so with an item scale of (2, 0, 1) the model gets (1.082808, 0.541404,
        /// 0.541404), because a zero axis counts as 1.
        /// </summary>
        [SerializeField]
        private Vector3 weaponScale = new Vector3(.541404f, .541404f, .541404f);
        /// <summary>
        /// Base scale for non-weapon models, combined with the item data's scale the same way as
        /// weaponScale.
        /// </summary>
        [SerializeField]
        private Vector3 itemScale = new Vector3(.180468f, .180468f, .180468f);

        [Header("UI Elements")]
        [SerializeField] private TextMeshPro textItemPrice;
        /// <summary>
        /// Optional. Every method that touches it checks HaveBuyButton first, so a slot without a
        /// buy button still shows the model and tooltip, with no price text or button forwarding.
        /// </summary>
        [SerializeField] protected ButtonBuy buyButton;

        [SerializeField]
        private ColorSchemeCollection colorScheme;
        /// <summary>
        /// Parent of the spawned model and of the rarity VFX. SetItem clears its children on every
        /// call, so both are replaced together when a new item is shown.
        /// </summary>
        [SerializeField]
        private Transform itemContainer;

        public event Action<InstancedItem> OnPurchase;
        public event Action<InstancedItem> OnHover;
        public event Action<UIShopItem3D> OnItemDestroy;
        public event Action OnInternalHideTooltip;
        public event Action OnInternalShowTooltip;
        protected bool HaveBuyButton => buyButton != null;
        public UIItemToolTip3D UIItemToolTip3D => _toolTip3D;
        public Transform ItemContainer => itemContainer;

        /// <summary>
        /// Created fresh in each SetItem call under the container's parent. Only its local position
        /// is read, by GetPositionShowToolTip.
        /// </summary>
        private GameObject posShowToolTipObj;

        /// <summary>
        /// Root of the spawned model. SetItemDynamic does nothing while this is null, so the
        /// bobbing starts only after SetItem.
        /// </summary>
        protected GameObject _item3DObj;
        [SerializeField]
        protected Vector3 offetSpawn = new Vector3(0, -0.05f, 0f);
        [SerializeField]
        private Vector3 offsetRotation;
        [SerializeField]
        protected AnimationCurve animationItemDynamic;

        /// <summary>
        /// Base scale saved by InstantiateItemPrefab so that SetScale can rebuild the same scale
        /// later.
        /// </summary>
        private Vector3 _parentScale;
        [SerializeField]
        protected float animationScale = 0.5f, speedItemDynamic = 1f;

        [Header("ShakeConfig")]
        [SerializeField]
        private float shakeDuration = 0.2f;
        [SerializeField]
        private float shakeStrength = 15f;
        [SerializeField]
        private int shakeVibrato = 25;

        [SerializeField] private Transform lockTagTransform;
        [SerializeField] private LockTagAnimationSetup lockTagAnimationSetup;

        public InstancedItem InstancedItem => _instancedItem;
        public bool IsLock => _isLock;

        [Header("VFX")]
        [SerializeField]
        private GameObject vfxPrefab;

        [Header("VFX Item Setting")]
        [Tooltip("If Item Have Own VFX")]
        [SerializeField]
        private float intervalTime = 2f;
        private GameObject vfxObject;
        /// <summary>
        /// Mesh of the module. If null it means item is just a Material/Consumable or
        /// </summary>
        protected MeshFilter childMeshFilter;
        protected MeshRenderer childMeshRenderer;
        /// <summary>
        /// Cached shader property id, used in SetItem to reset the emission intensity to 0 before
        /// any hover.
        /// </summary>
        private static readonly int EmissionIntensityID = Shader.PropertyToID("_EmissionIntensity");

        private ParticleSystem _particleSystem;


        [Header("Emission On Hover")]
        [SerializeField]
        private float targetEmissionValue;

        [SerializeField]
        private float durationEmission = 0.5f;
        /// <summary>
        /// Material whose emission is tweened. For weapons it comes from
        /// MountedItem.InstancedMaterial. For other items it is a copy of the first child
        /// renderer's shared material, so the emission changes don't alter the shared asset or
        /// other objects that use it.
        /// </summary>
        protected Material _weaponItemMaterialInstance;
        /// <summary>
        /// Running emission tween. Each new hover or exit completes the previous one before
        /// starting the next, so two tweens never write the intensity at once.
        /// </summary>
        private Sequence _emissionSequence;

        private MountedItem _mountedItem;
        protected InstancedItem _instancedItem;
        protected InventoryItemData _inventoryItemData;

        private IInventoryManager _inventoryManager;

        /// <summary>
        /// Resolved on first access if Awake has not filled the field yet. Awake also resolves it,
        /// so after Awake the getter just returns the cached value.
        /// </summary>
        public IInventoryManager InventoryManager
        {
            get {
                if (_inventoryManager == null)
                {
                    _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
                }
                return _inventoryManager;
            }
        }

        private IGameStateProvider _gameStateProvider;
        /// <summary>
        /// Tooltip object. If item is weapon, put it on item's child object
        /// </summary>
        protected UIItemToolTip3D _toolTip3D;
        /// <summary>
        /// Shop provider that owns the highlight light. Awake and AddTooltipEventLight resolve it
        /// only when it is still null, so a value set before them is kept.
        /// </summary>
        protected IShopItem3DProvider abm;

        private CursorManager _cursorManager;
        private ICharacterStatProvider _characterStatProvider;

        /// <summary>
        /// Gives -1 when no item is set. Otherwise it gives the instance's kill count, shown in the
        /// tooltip for kill-count weapons.
        /// </summary>
        private int ItemKillCount => _instancedItem?.KillCount ?? -1;

        /// <summary>
        /// Empty object placed at the model's top centre. SetLight reads its world position to aim
        /// the shared light, and it stays null for items without a mesh, which turns SetLight into
        /// a no-op.
        /// </summary>
        GameObject lightObject;
        private Vector3 localPositionToChild;
        /// <summary>
        /// World-space point of the chosen bounds corner, written in SetItem and
        /// UpdatePositionTooltip next to the local corner it came from.
        /// </summary>
        private Vector3 localPositionToThisTransform;
        /// <summary>
        /// Tooltip anchor computed from the mesh bounds. Its y and z are used as they are, and its
        /// x is a lower limit in GetPositionShowToolTip.
        /// </summary>
        private Vector3 localPositionTooltipTransform;

        private ISoundPlayer _soundPlayer;

        /// <summary>
        /// Replaces whatever the slot showed before. It resets the lock to false, so a locked
        /// previous item plays the unlock sound and animation. It then rebuilds the model,
        /// tooltips, colliders, anchors and VFX, and finally sets the price and rarity colour. The
        /// weapon and non-weapon branches differ in prefab choice, scale, material source, collider
        /// type and which corner becomes the light anchor. Item data that is neither a weapon nor
        /// non-null spawns nothing and still gets the tooltip position object and price.
        /// </summary>
        public virtual void SetItem(InstancedItem item, Vector3 scale, bool isTempItem = false)
        {
            _instancedItem = item;
            _inventoryItemData = item.ItemData;

            _isTempItem = isTempItem;

            // Runs before the rebuild. SetLock returns at once when already unlocked or when lock
            // rolls are disabled in the game config.
            SetLock(false);

            if (HaveBuyButton)
            {
                // Inactive tooltips are included (true), so the buy button drops its show and hide
                // handlers for every old tooltip before the container's children are cleared.
                // Without this, the buy button would keep handlers bound to tooltips from the
                // previous model.
                foreach (var oldToolTip in itemContainer.GetComponentsInChildren<UIItemToolTip3D>(true))
                {
                    buyButton.eventOnMouseHover -= oldToolTip.EventInternalShowTooltip;
                    buyButton.eventOnMouseExit -= oldToolTip.InternalHideTooltip;
                }
            }

            RGUtility.ClearChildren(itemContainer.transform);
            GameObject newTooltipSpawnPoint;
            // Weapons use the grid prefab or the mounted prefab, as the data's useGridPrefab flag
            // says, with weaponScale. Other items use the grid prefab's first child with
            // itemScale.
            if (item.ItemData is InventoryWeaponData)
            {
                _item3DObj = InstantiateItemPrefab(item.ItemData.useGridPrefab ? item.ItemData.gridPrefab : item.ItemData.mountedPrefab, itemContainer.transform, weaponScale, scale);

                _item3DObj.SetLayer(gameObject.layer);

                if (item.ItemData.useGridPrefab)
                {
                    // The grid controller copied from the grid prefab is removed, so the shop copy
                    // of the model carries no GridItemController.
                    Destroy(_item3DObj.GetComponent<GridItemController>());
                }

                // The root was set to this slot's layer above. Every descendant is set here too,
                // so the whole model renders and raycasts on the same layer as the shop item.
                Transform[] childTransform = _item3DObj.GetComponentsInChildren<Transform>();

                foreach (Transform t in childTransform)
                {
                    t.gameObject.SetLayer(gameObject.layer);
                }

                // Each child of the spawned weapon is treated as one part. Each pass adds a
                // tooltip, may add a collider, and recomputes the bounds anchors and the light
                // anchor, so the anchors end up from the last part that has a mesh.
                if (_item3DObj.transform.childCount > 0)
                {
                    for (int x = 0; x < _item3DObj.transform.childCount; x++)
                    {
                        GameObject childObject = _item3DObj.transform.GetChild(x).gameObject;
                        // For a weapon grid prefab that is not a temp item, the prefab root is
                        // used instead of each child. The tooltip, mesh lookup and particles then
                        // all work on the root, in the first pass of this loop only.
                        if (item.ItemData.useGridPrefab && !_isTempItem)
                        {
                            if (x > 0) break;
                            childObject = _item3DObj.transform.gameObject;
                        }

                        // Temp items share one tooltip on the model root, added only if the root
                        // has none. Other items get a tooltip on each part.
                        if (isTempItem)
                        {
                            if (childObject.transform.parent.GetComponent<UIItemToolTip3D>() == null)
                            {
                                _toolTip3D = childObject.transform.parent.gameObject.AddComponent<UIItemToolTip3D>();
                            }
                        }
                        else
                        {
                            _toolTip3D = childObject.AddComponent<UIItemToolTip3D>();
                        }

                        // The delay is set after Setup on each pass, so every tooltip gets the
                        // same 0.25 value no matter what Setup applies.
                        _toolTip3D.Setup(_instancedItem, this, isTempItem);
                        _toolTip3D.TooltipDelay = .25f;
                        // AddEvent runs once per loop pass, except for temp items, whose shared
                        // tooltip is subscribed only on the first pass.
                        if (!isTempItem || x == 0) AddEvent();

                        if (!isTempItem && !item.ItemData.useGridPrefab)
                        {
                            // Only non-temp, non-grid weapons get a convex MeshCollider on each
                            // part. Grid prefabs and temp items get no collider from this loop.
                            childObject.AddComponent<MeshCollider>().convex = true;
                        }


                        MeshFilter[] meshFilters = childObject.GetComponentsInChildren<MeshFilter>();
                        if (meshFilters.Length > 0)
                        {
                            // The first mesh in the part's hierarchy decides the bounds. The
                            // matching renderer is taken the same way but may belong to a
                            // different descendant.
                            childMeshFilter = meshFilters[0];

                            if (childMeshFilter)
                            {
                                MeshRenderer[] meshRenderers = childObject.GetComponentsInChildren<MeshRenderer>();
                                if (meshRenderers.Length > 0)
                                {
                                    childMeshRenderer = meshRenderers[0];
                                }

                                // The mesh's local bounds give two opposite corners (max and min).
                                // Both are taken to world space so the tooltip anchor can follow
                                // the part's current rotation and scale.
                                Bounds bounds = childMeshFilter.sharedMesh.bounds;

                                var boundsMax = bounds.center + bounds.extents;
                                var boundsMin = bounds.center - bounds.extents;

                                var transformPoint = childObject.transform.TransformPoint(boundsMax);
                                var transformForPoint = childObject.transform.TransformPoint(boundsMin);

                                var transformPointCenter = childObject.transform.TransformPoint(bounds.center);

                                // If rotation makes the local max corner land at a lower world z
                                // than the min corner, the two are swapped, both in world and
                                // local form. This keeps transformPoint as the corner nearer the
                                // higher world z.
                                if (transformPoint.z < transformForPoint.z)
                                {
                                    var temp = transformForPoint;
                                    transformForPoint = transformPoint;
                                    transformPoint = temp;

                                    var tempLocalPoint = boundsMin;
                                    boundsMin = boundsMax;
                                    boundsMax = tempLocalPoint;
                                }

                                localPositionTooltipTransform = transformPoint;

                                // The world centre is the midpoint of the two world corners. If
                                // the centre lies right of transformPoint, the other corner lies
                                // right of it, so the anchor takes the larger x. With corner x
                                // values 1 and 3 and centre x 2, a transformPoint at 1 makes the
                                // anchor use 3.
                                if (transformPointCenter.x > transformPoint.x)
                                {
                                    localPositionTooltipTransform = new Vector3(transformForPoint.x, transformPoint.y, transformPoint.z);
                                }

                                // Weapons keep the local corner chosen by the z swap. The
                                // non-weapon branch instead picks the corner that sits higher in
                                // world y.
                                localPositionToChild = boundsMax;
                                localPositionToThisTransform = childObject.transform.TransformPoint(localPositionToChild);

                                // A new light anchor is made for each part with a mesh. The field
                                // keeps the last one, placed at the part's local x and z of 0 and
                                // the chosen corner's height. SetParent keeps the world position
                                // while moving it under this slot.
                                lightObject = new GameObject("Spot Light Position");
                                lightObject.transform.position = childObject.transform.TransformPoint(new Vector3(0f, localPositionToChild.y, 0f));
                                lightObject.transform.SetParent(this.transform);
                                lightObject.SetLayer(gameObject.layer);
                            }
                        }


                        if (childObject.transform.childCount > 0)
                        {
                            // Only a direct child named exactly "ParticleSystem" is searched, and
                            // every particle system inside it is retuned.
                            var particleSystem = childObject.transform.Find("ParticleSystem");
                            if (particleSystem != null)
                            {
                                var ps = particleSystem.GetComponentsInChildren<ParticleSystem>();
                                foreach (var p in ps)
                                {
                                    // The system is stopped and cleared first, because Unity
                                    // changes duration only while a system is stopped. Here
                                    // main.duration is set to 5.
                                    p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                                    var main = p.main;
                                    main.duration = 5;

                                    var emission = p.emission;
                                    // A system with no bursts gets one at time 0 that emits the
                                    // current rate-over-time count once per cycle at intervalTime.
                                    if (emission.burstCount == 0)
                                    {
                                        emission.SetBursts(new[] { new ParticleSystem.Burst(0.0f, emission.rateOverTime, 1, intervalTime) });
                                    }

                                    var burst = emission.GetBurst(0);
                                    // The count is read before the rate is zeroed. Continuous
                                    // emission becomes burst 0, so a rate of 10 per second turns
                                    // into a burst of 10 with a rate of 0.
                                    burst.count = emission.rateOverTime;
                                    emission.rateOverTime = 0.0f;
                                    burst.repeatInterval = intervalTime;
                                    emission.SetBurst(0, burst);

                                    p.Play();
                                }
                            }
                        }
                    }
                }

                // Only a weapon with a MountedItem component gives a material instance. Without
                // one, the emission tween has no material and does nothing.
                _mountedItem = _item3DObj.GetComponent<MountedItem>();
                if (_mountedItem)
                {
                    _weaponItemMaterialInstance = _mountedItem.InstancedMaterial;
                }
            }
            else if (item.ItemData != null)
            {
                // Non-weapon items spawn the grid prefab's first child, not the grid prefab
                // itself, and copy the grid prefab's root name onto the instance.
                _item3DObj = InstantiateItemPrefab(item.ItemData.gridPrefab.transform.GetChild(0).gameObject, itemContainer.transform, itemScale, scale);

                _item3DObj.SetLayer(gameObject.layer);
                _item3DObj.name = item.ItemData.gridPrefab.transform.name;

                for (int x = 0; x < _item3DObj.transform.childCount; x++)
                {
                    GameObject childObject = _item3DObj.transform.GetChild(x).gameObject;

                    Transform[] childTransform = childObject.GetComponentsInChildren<Transform>();

                    foreach (Transform t in childTransform)
                    {
                        t.gameObject.SetLayer(gameObject.layer);
                    }

                    // Only the first child with a MeshRenderer gets a material copy. The other
                    // children keep their shared materials, so hover emission lights only that
                    // first child.
                    if (_weaponItemMaterialInstance == null && childObject.GetComponent<MeshRenderer>() != null)
                    {
                        _weaponItemMaterialInstance = Instantiate(childObject.GetComponent<MeshRenderer>().sharedMaterial);
                        childObject.GetComponent<MeshRenderer>().material = _weaponItemMaterialInstance;
                    }

                    // Starts the emission intensity at 0 so the hover glow tweens up from dark.
                    // It is skipped while no material exists.
                    if (_weaponItemMaterialInstance != null && _weaponItemMaterialInstance.HasFloat(EmissionIntensityID))
                    {
                        if (_weaponItemMaterialInstance.HasFloat(EmissionIntensityID)
                            && _weaponItemMaterialInstance.GetFloat(EmissionIntensityID) != 0)
                        {
                            _weaponItemMaterialInstance.SetFloat(EmissionIntensityID, 0);
                        }
                    }

                    // Same tooltip rule as the weapon branch: one tooltip on the root for temp
                    // items, one per child otherwise. Only pass 0 subscribes AddEvent for temp
                    // items.
                    if (isTempItem)
                    {
                        if (childObject.transform.parent.GetComponent<UIItemToolTip3D>() == null)
                        {
                            _toolTip3D = childObject.transform.parent.gameObject.AddComponent<UIItemToolTip3D>();
                        }
                    }
                    else
                    {
                        _toolTip3D = childObject.AddComponent<UIItemToolTip3D>();
                    }

                    _toolTip3D.Setup(_instancedItem, this, isTempItem);
                    _toolTip3D.TooltipDelay = .25f;
                    if (!isTempItem || x == 0) AddEvent();

                    MeshFilter[] meshFilters = childObject.GetComponentsInChildren<MeshFilter>();
                    if (meshFilters.Length > 0)
                    {
                        childMeshFilter = meshFilters[0];

                        if (childMeshFilter)
                        {
                            MeshRenderer[] meshRenderers = childObject.GetComponentsInChildren<MeshRenderer>();
                            if (meshRenderers.Length > 0)
                            {
                                childMeshRenderer = meshRenderers[0];
                            }

                            Bounds bounds = childMeshFilter.sharedMesh.bounds;

                            var boundsMax = bounds.center + bounds.extents;
                            var boundsMin = bounds.center - bounds.extents;

                            var transformPoint = childObject.transform.TransformPoint(boundsMax);
                            var transformForPoint = childObject.transform.TransformPoint(boundsMin);

                            var transformPointCenter = childObject.transform.TransformPoint(bounds.center);

                            if (transformPoint.z < transformForPoint.z)
                            {
                                var temp = transformForPoint;
                                transformForPoint = transformPoint;
                                transformPoint = temp;

                                var tempLocalPoint = boundsMin;
                                boundsMin = boundsMax;
                                boundsMax = tempLocalPoint;
                            }

                            localPositionTooltipTransform = transformPoint;

                            if (transformPointCenter.x > transformPoint.x)
                            {
                                localPositionTooltipTransform = new Vector3(transformForPoint.x, transformPoint.y, transformPoint.z);
                            }

                            // Unlike the weapon branch, the corner used for the light height is
                            // whichever of the two local corners maps to the higher world y.
                            localPositionToChild = transformPoint.y > transformForPoint.y ? boundsMax : boundsMin;
                            localPositionToThisTransform = childObject.transform.TransformPoint(localPositionToChild);

                            lightObject = new GameObject("Spot Light Position");
                            lightObject.transform.position = childObject.transform.TransformPoint(new Vector3(0f, localPositionToChild.y, 0f));
                            lightObject.transform.SetParent(this.transform);
                            lightObject.SetLayer(gameObject.layer);
                        }
                    }


                    // Non-temp items get a BoxCollider on each child. It is fitted to
                    // childMeshFilter's bounds, which may carry over from an earlier child when
                    // this one has no mesh.
                    if (!_isTempItem)
                    {
                        var childMeshBoxCollider = item.ItemData.gridPrefab.GetComponent<BoxCollider>();

                        var center = Vector3.zero;
                        var size = Vector3.zero;

                        if (childMeshFilter)
                        {
                            var childMeshBound = childMeshFilter.sharedMesh.bounds;
                            center = childMeshBound.center;
                            size = childMeshBound.size;
                        }

                        var boxcollider = childObject.AddComponent<BoxCollider>();
                        boxcollider.center = childMeshFilter != null ? center : Vector3.zero;
                        // With no mesh at all, the box is one unit divided by the child's x scale.
                        // At a local scale of 0.5 that gives size 2, which is 1 unit once the
                        // child's own scale is applied.
                        boxcollider.size = childMeshFilter != null ? size : Vector3.one / childObject.transform.localScale.x;
                    }

                    // Particle systems under non-weapon items are retuned exactly as in the weapon
                    // branch.
                    if (childObject.transform.childCount > 0)
                    {
                        var particleSystem = childObject.transform.Find("ParticleSystem");
                        if (particleSystem != null)
                        {
                            var ps = particleSystem.GetComponentsInChildren<ParticleSystem>();
                            foreach (var p in ps)
                            {
                                p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                                var main = p.main;
                                main.duration = 5;

                                var emission = p.emission;
                                if (emission.burstCount == 0)
                                {
                                    emission.SetBursts(new[] { new ParticleSystem.Burst(0.0f, emission.rateOverTime, 1, intervalTime) });
                                }

                                var burst = emission.GetBurst(0);
                                burst.count = emission.rateOverTime;
                                emission.rateOverTime = 0.0f;
                                burst.repeatInterval = intervalTime;
                                emission.SetBurst(0, burst);

                                p.Play();
                            }
                        }
                    }
                }
            }

            // A new tooltip position object is created on every call, parented outside
            // itemContainer, so clearing the container does not remove it.
            posShowToolTipObj = new GameObject("Position Show Tool Tip");
            posShowToolTipObj.transform.SetParent(itemContainer.transform.parent);
            posShowToolTipObj.transform.localPosition = positionShowToolTip;

            // Rarity VFX are spawned only when a mesh and a renderer were found. The particle
            // shape emits from that renderer, and the VFX sit at the model's local position inside
            // the container.
            if (childMeshFilter)
            {
                if (childMeshRenderer)
                {
                    vfxObject = Instantiate(vfxPrefab, itemContainer.transform);
                    vfxObject.SetLayer(gameObject.layer);
                    vfxObject.transform.localPosition = _item3DObj.transform.localPosition;
                    _particleSystem = vfxObject.transform.GetComponent<ParticleSystem>();
                    var shape = _particleSystem.shape;
                    shape.meshRenderer = childMeshRenderer;

                    // Receives the object that holds the renderer just used for the VFX shape. The
                    // base body is empty, so only overrides add anything here.
                    AddVFXDissolveTemporaryItem(childMeshRenderer.gameObject);
                }
            }

            // Price and rarity colour come last, because SetItemData needs vfxObject and
            // _particleSystem set above.
            SetItemData(item);
        }

        /// <summary>
        /// Recomputes the tooltip anchor and chosen corner from the current transforms after the
        /// slot has moved, without creating new lights or colliders. It reuses the mesh stored by
        /// SetItem for every child. Each pass overwrites the results, so the last child wins, and
        /// nothing changes when no mesh was stored.
        /// </summary>
        public void UpdatePositionTooltip()
        {
            if (_instancedItem == null) return;

            if (this._instancedItem.ItemData is InventoryWeaponData)
            {
                if (_item3DObj.transform.childCount > 0)
                {
                    for (int x = 0; x < _item3DObj.transform.childCount; x++)
                    {
                        GameObject childObject = _item3DObj.transform.GetChild(x).gameObject;
                        if (childMeshFilter)
                        {
                            childMeshRenderer = childObject.GetComponent<MeshRenderer>();

                            Bounds bounds = childMeshFilter.sharedMesh.bounds;

                            var boundsMax = bounds.center + bounds.extents;
                            var boundsMin = bounds.center - bounds.extents;

                            var transformPoint = childObject.transform.TransformPoint(boundsMax);
                            var transformForPoint = childObject.transform.TransformPoint(boundsMin);

                            var transformPointCenter = childObject.transform.TransformPoint(bounds.center);

                            if (transformPoint.z < transformForPoint.z)
                            {
                                var temp = transformForPoint;
                                transformForPoint = transformPoint;
                                transformPoint = temp;

                                var tempLocalPoint = boundsMin;
                                boundsMin = boundsMax;
                                boundsMax = tempLocalPoint;
                            }

                            localPositionTooltipTransform = transformPoint;

                            if (transformPointCenter.x > transformPoint.x)
                            {
                                localPositionTooltipTransform = new Vector3(transformForPoint.x, transformPoint.y, transformPoint.z);
                            }

                            localPositionToChild = boundsMax;
                            localPositionToThisTransform = childObject.transform.TransformPoint(localPositionToChild);
                        }
                    }

                }
            }
            else if (this._instancedItem.ItemData != null)
            {
                for (int x = 0; x < _item3DObj.transform.childCount; x++)
                {
                    GameObject childObject = _item3DObj.transform.GetChild(x).gameObject;
                    var childMeshBoxCollider = childObject.GetComponent<BoxCollider>();

                    if (childMeshFilter)
                    {
                        Bounds bounds = childMeshFilter.sharedMesh.bounds;

                        var boundsMax = bounds.center + bounds.extents;
                        var boundsMin = bounds.center - bounds.extents;

                        var transformPoint = childObject.transform.TransformPoint(boundsMax);
                        var transformForPoint = childObject.transform.TransformPoint(boundsMin);

                        var transformPointCenter = childObject.transform.TransformPoint(bounds.center);

                        if (transformPoint.z < transformForPoint.z)
                        {
                            var temp = transformForPoint;
                            transformForPoint = transformPoint;
                            transformPoint = temp;

                            var tempLocalPoint = boundsMin;
                            boundsMin = boundsMax;
                            boundsMax = tempLocalPoint;
                        }

                        localPositionTooltipTransform = transformPoint;

                        if (transformPointCenter.x > transformPoint.x)
                        {
                            localPositionTooltipTransform = new Vector3(transformForPoint.x, transformPoint.y, transformPoint.z);
                        }

                        localPositionToChild = transformPoint.y > transformForPoint.y ? boundsMax : boundsMin;
                        localPositionToThisTransform = childObject.transform.TransformPoint(localPositionToChild);
                    }
                }
            }
        }

        /// <summary>
        /// Returns without effect when the state is unchanged or when lock rolls are disabled, so
        /// no sound plays in either case. Otherwise it plays the lock or unlock sound and raises
        /// OnLockItem. Awake subscribes SetLockTagObject to that event, which starts the tag
        /// animation.
        /// </summary>
        public void SetLock(bool isLock)
        {
            if (_isLock == isLock || !_gameStateProvider.GameConfig.enableLockItemRoll) return;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _isLock = isLock;

            if (isLock)
            {
                _soundPlayer.PlayUISound(GameSoundID.UI_PurchaseLock);
            }
            else
            {
                _soundPlayer.PlayUISound(GameSoundID.UI_PurchaseUnlock);
            }

            OnLockItem?.Invoke(isLock);
        }

        /// <summary>
        /// The tag animation runs only when a lock tag transform is assigned, so slots without one
        /// just change state and play sound.
        /// </summary>
        private void SetLockTagObject(bool isLock)
        {
            if (lockTagTransform != null)
            {
                SetLockTagAnimation(isLock);
            }
        }

        /// <summary>
        /// Called once from SetItem, after the rarity VFX are created, with the object holding the
        /// mesh renderer. The base version does nothing.
        /// </summary>
        protected virtual void AddVFXDissolveTemporaryItem(GameObject childObject)
        {

        }

        /// <summary>
        /// Spawns the prefab under the parent, offsets it by the spawn offset plus the item's
        /// offset, and sets its world rotation from the two offset rotations. Scale is the base
        /// scale times the item's scale per axis, with 0 read as 1. The base scale is stored for
        /// SetScale.
        /// </summary>
        protected virtual GameObject InstantiateItemPrefab(GameObject itemPrefab, Transform parentTransform, Vector3 parentScale, Vector3 deepChildScale)
        {
            GameObject gameObjectSpawn = Instantiate(itemPrefab, parentTransform);

            // The same position that SetItemDynamic rebuilds every frame with the bob added, so
            // any other change to local position is overwritten on the next Update.
            gameObjectSpawn.transform.localPosition = offetSpawn + _instancedItem.ItemData.offsetPosition;
            gameObjectSpawn.transform.rotation = Quaternion.Euler(offsetRotation) * Quaternion.Euler(_instancedItem.ItemData.offsetRotation);

            this._parentScale = parentScale;

            gameObjectSpawn.transform.localScale = new Vector3(_parentScale.x * ((_instancedItem.ItemData.scale.x != 0) ? _instancedItem.ItemData.scale.x : 1),
                _parentScale.y * ((_instancedItem.ItemData.scale.y != 0) ? _instancedItem.ItemData.scale.y : 1),
                _parentScale.z * ((_instancedItem.ItemData.scale.z != 0) ? _instancedItem.ItemData.scale.z : 1));

            return gameObjectSpawn;
        }

        private void DebugMesh()
        {
            for (int x = 0; x < _item3DObj.transform.childCount; x++)
            {
                GameObject childObject = _item3DObj.transform.GetChild(x).gameObject;
                childObject.SetLayer(gameObject.layer);
                _weaponItemMaterialInstance = Instantiate(childObject.GetComponent<MeshRenderer>().sharedMaterial);
                childObject.GetComponent<MeshRenderer>().material = _weaponItemMaterialInstance;

                if (_weaponItemMaterialInstance.HasFloat("_EmissionIntensity"))
                {
                    if (_weaponItemMaterialInstance.GetFloat("_EmissionIntensity") != 0)
                    {
                        _weaponItemMaterialInstance.SetFloat("_EmissionIntensity", 0);
                    }
                }

                _toolTip3D = childObject.AddComponent<UIItemToolTip3D>();
                _toolTip3D.Setup(_instancedItem, this, _isTempItem);
                AddEvent();

                var boxcollider = childObject.AddComponent<BoxCollider>();
                boxcollider.center = Vector3.zero;
                boxcollider.size = Vector3.one / childObject.transform.localScale.x;


                childMeshFilter = childObject.GetComponent<MeshFilter>();
                if (childMeshFilter)
                {
                    childMeshRenderer = childObject.GetComponent<MeshRenderer>();

                    Bounds bounds = childMeshFilter.sharedMesh.bounds;

                    var boundsMax = bounds.center + bounds.extents;
                    var boundsMin = bounds.center - bounds.extents;

                    var transformPoint = childObject.transform.TransformPoint(boundsMax);
                    var transformForPoint = childObject.transform.TransformPoint(boundsMin);

                    var transformPointCenter = childObject.transform.TransformPoint(bounds.center);

                    if (transformPoint.z < transformForPoint.z)
                    {
                        var temp = transformForPoint;
                        transformForPoint = transformPoint;
                        transformPoint = temp;

                        var tempLocalPoint = boundsMin;
                        boundsMin = boundsMax;
                        boundsMax = tempLocalPoint;
                    }

                    localPositionTooltipTransform = transformPoint;

                    if (transformPointCenter.x > transformPoint.x)
                    {
                        localPositionTooltipTransform = new Vector3(transformForPoint.x, transformPoint.y, transformPoint.z);
                    }

                    localPositionToChild = boundsMax;
                    localPositionToThisTransform = childObject.transform.TransformPoint(localPositionToChild);



                    Dictionary<string, Vector3> custom = new Dictionary<string, Vector3>();
                    custom.Add("center", bounds.center);
                    custom.Add("extents", bounds.extents);
                    custom.Add("max", boundsMax);
                    custom.Add("min", boundsMin);
                    custom.Add("transformPointMax", transformPoint);
                    custom.Add("transformPointMin", transformForPoint);
                    custom.Add("size", bounds.size);
                    custom.Add("localPositionTooltipTransform", localPositionTooltipTransform);

                    foreach (var t in custom)
                    {
                        GameObject badThing = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        badThing.transform.SetParent(childObject.transform);
                        badThing.transform.localPosition = t.Value;
                        badThing.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                        badThing.transform.name = t.Key;
                        badThing.SetLayer(gameObject.layer);
                    }

                }
            }
        }

        /// <summary>
        /// Does nothing without a buy button. The suffix is "hp" when the character can pay with
        /// health and "g" otherwise, so a buy price of 25 reads "25hp" or "25g". The price comes
        /// from the inventory manager, not from the item.
        /// </summary>
        public void SetPrice(InstancedItem item)
        {
            if (!HaveBuyButton) return;
            if (_characterStatProvider == null)
            {
                _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            }

            string glyph = _characterStatProvider.CanPayHpToBuyItem ? "hp" : "g";

            int itemBuyPrice = InventoryManager.GetBuyPrice(item);
            textItemPrice.text = itemBuyPrice.ToString() + glyph;
        }

        /// <summary>
        /// The rarity VFX colour is found by the item's tier in the colour scheme. A tier missing
        /// from the scheme destroys the VFX object instead of leaving it in the default colour.
        /// Simulate(2) advances the system two seconds, so it appears already running.
        /// </summary>
        private void SetItemData(InstancedItem item)
        {
            var rarity = item.Rarity;

            SetPrice(item);

            if (vfxObject)
            {
                var colorTier = colorScheme.vfxItem3DSchemes.colors.Find(x => x.tier == rarity);

                if (colorTier != null)
                {
                    _particleSystem.startColor = colorTier.colorPrimary;
                    _particleSystem.Simulate(2);
                    _particleSystem.Play();
                }
                else
                {
                    Destroy(vfxObject);
                }
            }
        }


        private bool _isLock;


        /// <summary>
        /// Resolves the services SetItem and the handlers need, then subscribes the buy button and
        /// the internal tooltip events to the hover, exit, click and light handlers. OnDestroy
        /// removes the same subscriptions. Any subscription added here needs a matching removal
        /// there.
        /// </summary>
        protected virtual void Awake()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();

            if (abm == null) abm = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();

            if (HaveBuyButton == true)
            {
                buyButton.UIShopItem3D = this;
                buyButton.eventOnMouseClick += HandleOnClick;
                buyButton.eventOnMouseHover += HandleOnHover;
                buyButton.eventOnMouseExit += HandleOnExit;
                // Buy-button hover also turns on the provider's light and aims it with SetLight.
                // HandleOnHover calls StartLight as well, so one hover reaches StartLight twice.
                buyButton.eventOnMouseHover += abm.StartLight;
                buyButton.eventOnMouseHover += SetLight;
                buyButton.eventOnMouseExit += abm.EndLight;
            }

            // Connects lock state changes to the tag animation for the whole life of the object.
            OnLockItem += SetLockTagObject;
            AddEventLight();
        }

        /// <summary>
        /// Lets code that calls EmitOnInternalShowTooltip and EmitOnInternalHideTooltip drive the
        /// same light as a real hover. Subclasses can override this together with RemoveEventLight.
        /// </summary>
        protected virtual void AddEventLight()
        {
            OnInternalShowTooltip += abm.StartLight;
            OnInternalShowTooltip += SetLight;
            OnInternalHideTooltip += abm.EndLight;
        }

        private DG.Tweening.Sequence _sequence;
        private Sequence _pinSequence;
        private Sequence _tagSequence;
        private Sequence _buttonParentSequence;

        public event Action<bool> OnLockItem;

        /// <summary>
        /// Called by SetItem for each tooltip it creates. It sends tooltip hover and exit to
        /// emission and light, and tooltip click to the same click handler as the buy button. With
        /// a buy button, the button's hover and exit also open and close this tooltip. For a weapon
        /// with several parts, the button's tooltip reference ends up as the last part's tooltip.
        /// </summary>
        protected virtual void AddEvent()
        {
            if (!_toolTip3D) return;
            _toolTip3D.eventOnMouseHover += HandleTooltipHover;
            _toolTip3D.eventOnMouseHover += StartEmission;
            _toolTip3D.eventOnMouseExit += EndEmission;
            _toolTip3D.eventOnMouseClick += HandleOnClick;

            AddTooltipEventLight();

            if (!HaveBuyButton) return;

            buyButton.UIItemToolTip3D = _toolTip3D;
            buyButton.eventOnMouseHover += _toolTip3D.EventInternalShowTooltip;
            buyButton.eventOnMouseExit += _toolTip3D.InternalHideTooltip;
        }

        /// <summary>
        /// Resolves abm if Awake has not done so yet, because AddEvent can run while this is being
        /// set up.
        /// </summary>
        protected virtual void AddTooltipEventLight()
        {
            if (abm == null) abm = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _toolTip3D.eventOnMouseHover += abm.StartLight;
            _toolTip3D.eventOnMouseHover += SetLight;
            _toolTip3D.eventOnMouseExit += abm.EndLight;
        }

        /// <summary>
        /// Raises OnItemDestroy first, while the item and tooltip are still wired, then undoes the
        /// Awake subscriptions and those AddEvent made for the tooltip held in _toolTip3D. The two
        /// early returns skip the tooltip and buy-button steps when either is missing.
        /// </summary>
        protected virtual void OnDestroy()
        {
            OnItemDestroy?.Invoke(this);
            OnLockItem -= SetLockTagObject;

            if (HaveBuyButton == true)
            {
                buyButton.eventOnMouseClick -= HandleOnClick;
                buyButton.eventOnMouseHover -= HandleOnHover;
                buyButton.eventOnMouseExit -= HandleOnExit;
                buyButton.eventOnMouseHover -= abm.StartLight;
                buyButton.eventOnMouseHover -= SetLight;
                buyButton.eventOnMouseExit -= abm.EndLight;
            }

            RemoveEventLight();

            if (!_toolTip3D) return;
            _toolTip3D.eventOnMouseHover -= StartEmission;
            _toolTip3D.eventOnMouseHover -= HandleTooltipHover;
            _toolTip3D.eventOnMouseExit -= EndEmission;
            _toolTip3D.eventOnMouseClick -= HandleOnClick;


            RemoveTooltipEventLight();

            if (!HaveBuyButton) return;

            buyButton.eventOnMouseHover -= _toolTip3D.EventInternalShowTooltip;
            buyButton.eventOnMouseExit -= _toolTip3D.InternalHideTooltip;
        }

        protected virtual void RemoveEventLight()
        {
            OnInternalShowTooltip -= abm.StartLight;
            OnInternalShowTooltip -= SetLight;
            OnInternalHideTooltip -= abm.EndLight;
        }

        protected virtual void RemoveTooltipEventLight()
        {
            _toolTip3D.eventOnMouseHover -= abm.StartLight;
            _toolTip3D.eventOnMouseHover -= SetLight;
            _toolTip3D.eventOnMouseExit -= abm.EndLight;
        }

        /// <summary>
        /// Clicks are ignored in upgrade mode. Button 0 raises OnPurchase with the current item,
        /// button 1 toggles the lock, and any other button does nothing.
        /// </summary>
        public void HandleOnClick(int mouse)
        {
            if (InventoryManager.InventoryState == InventoryState.UpgradeMode) return;

            if (mouse == 0)
            {
                OnPurchase?.Invoke(this.InstancedItem);
                return;
            }
            if (mouse == 1)
            {
                SetLock(!_isLock);
            }
        }

        /// <summary>
        /// Buy-button hover: starts the glow, turns on the light and reports the item through
        /// OnHover.
        /// </summary>
        protected void HandleOnHover()
        {
            StartEmission();
            abm.StartLight();
            OnHover?.Invoke(this.InstancedItem);
        }
        /// <summary>
        /// Tooltip hover only reports the item, because the tooltip's own events already start the
        /// emission and the light.
        /// </summary>
        protected void HandleTooltipHover()
        {
            OnHover?.Invoke(this.InstancedItem);
        }

        protected void HandleOnExit()
        {
            EndEmission();
            abm.EndLight();
        }

        /// <summary>
        /// Places the provider's light at the light anchor plus the provider offset and the item's
        /// offset. The rotation comes from the sum of the two Euler offsets. It returns early for
        /// items without a mesh anchor or before SetItem.
        /// </summary>
        protected void SetLight()
        {
            if (lightObject == null || this._instancedItem == null) return;

            var positionLight = lightObject.transform.position + abm.OffsetLightPosition + _instancedItem.ItemData.lightOffsetPosition;
            var rotationLight = Quaternion.Euler(_instancedItem.ItemData.lightOffsetRotation + abm.OffsetLightRotation);

            abm.SetLightObject(positionLight, rotationLight);
        }

        /// <summary>
        /// Returns when the material lacks the _ENABLEEMISSION property. On the first hover, with
        /// that flag at 0, it turns on the emission keyword and the flag, sets a white emission
        /// colour and copies the main texture in as the emission texture. Killing with
        /// complete=true snaps the previous tween to its end before the new one starts from that
        /// value.
        /// </summary>
        protected void StartEmission()
        {
            if (_weaponItemMaterialInstance != null
                && !_weaponItemMaterialInstance.HasFloat("_ENABLEEMISSION")) return;

            if (_weaponItemMaterialInstance && _instancedItem.ItemData.useEmission)
            {
                if (_weaponItemMaterialInstance.GetFloat("_ENABLEEMISSION") == 0)
                {
                    _weaponItemMaterialInstance.EnableKeyword("_ENABLEEMISSION");
                    _weaponItemMaterialInstance.SetFloat("_ENABLEEMISSION", 1);
                    _weaponItemMaterialInstance.SetColor("_EmissionColor", Color.white);
                    Texture maintex = _weaponItemMaterialInstance.GetTexture("_MainTex");
                    _weaponItemMaterialInstance.SetTexture("_EmissionTex", maintex);
                }

                if (_emissionSequence != null)
                {
                    _emissionSequence.Kill(true);
                    _emissionSequence = null;
                }

                _emissionSequence = WeaponItemEmission(targetEmissionValue);
            }
        }

        /// <summary>
        /// Fades the emission intensity back to 0 after completing any running tween. It does
        /// nothing when the item has no material or does not use emission.
        /// </summary>
        protected void EndEmission()
        {
            if (_weaponItemMaterialInstance && _instancedItem.ItemData.useEmission)
            {
                if (_emissionSequence != null)
                {
                    _emissionSequence.Kill(true);
                    _emissionSequence = null;
                }

                _emissionSequence = WeaponItemEmission(0);
            }
        }

        /// <summary>
        /// Returns an empty sequence when the material has no _EmissionIntensity. Otherwise it
        /// tweens from the value read now to the target over durationEmission. The getter returns
        /// that captured start value, and the setter writes each step to the material.
        /// </summary>
        private Sequence WeaponItemEmission(float targetValue)
        {
            var sequence = DOTween.Sequence();

            if (_weaponItemMaterialInstance != null && _weaponItemMaterialInstance.HasFloat("_EmissionIntensity"))
            {

                float currentValue = _weaponItemMaterialInstance.GetFloat("_EmissionIntensity");
                var tween = DOTween.To(() => {
                    return currentValue;
                }, x => {
                    _weaponItemMaterialInstance.SetFloat("_EmissionIntensity", x);
                }, targetValue, durationEmission);

                sequence.Append(tween);
            }

            return sequence;
        }

        private void Update()
        {
            SetItemDynamic();
        }

        protected float timer;

        /// <summary>
        /// Bobs the model. The timer advances by speedItemDynamic times the frame time, and the
        /// local y becomes the base offset plus the curve value times animationScale. Once the
        /// timer passes the curve's last key it resets to 0. With speed 1, 50 frames per second and
        /// a last key at 2, it resets after about 101 frames.
        /// </summary>
        protected virtual void SetItemDynamic()
        {
            if (_item3DObj == null) return;

            timer += speedItemDynamic * Time.deltaTime;
            Vector3 posLocal = _item3DObj.transform.localPosition;

            posLocal = new Vector3(offetSpawn.x + _instancedItem.ItemData.offsetPosition.x, offetSpawn.y + _instancedItem.ItemData.offsetPosition.y + (animationItemDynamic.Evaluate(timer) * animationScale), offetSpawn.z + _instancedItem.ItemData.offsetPosition.z);

            _item3DObj.transform.localPosition = posLocal;

            float lastTimeKeyframe = animationItemDynamic[animationItemDynamic.length - 1].time;

            if (timer > lastTimeKeyframe)
            {
                timer = 0;
            }
        }

        /// <summary>
        /// Reapplies the same world rotation that InstantiateItemPrefab set.
        /// </summary>
        protected virtual void SetRotation()
        {
            _item3DObj.transform.rotation = Quaternion.Euler(offsetRotation) * Quaternion.Euler(_instancedItem.ItemData.offsetRotation);
        }

        /// <summary>
        /// Reapplies the spawn scale from the stored base scale and the item's scale, with zero
        /// axes counting as 1.
        /// </summary>
        protected virtual void SetScale()
        {
            _item3DObj.transform.localScale = new Vector3(_parentScale.x * ((_instancedItem.ItemData.scale.x != 0) ? _instancedItem.ItemData.scale.x : 1),
               _parentScale.y * ((_instancedItem.ItemData.scale.y != 0) ? _instancedItem.ItemData.scale.y : 1),
               _parentScale.z * ((_instancedItem.ItemData.scale.z != 0) ? _instancedItem.ItemData.scale.z : 1));
        }

        /// <summary>
        /// The tooltip is looked up by item data on each call, and nothing happens when none
        /// matches. Showing passes BuildTooltip as the content callback and this slot as the owner.
        /// </summary>
        public virtual void ShowTooltip(bool isShow)
        {
            var tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            var tooltip = tooltipManager.ResolveTooltip(_instancedItem.ItemData);
            if (tooltip is null) return;
            if (isShow)
            {
                tooltip.ShowTooltip(builder => BuildTooltip(builder), this);
            }
            else
            {
                tooltip.Hide(false);
            }
        }

        /// <summary>
        /// Fills the tooltip with the item picture, translated name, key tags, then the weapon or
        /// shield stats or just the powerups, then the description and consumable routines. Each
        /// label falls back through GetTermTranslationSafe, and the name falls back to the item's
        /// own name.
        /// </summary>
        protected virtual void BuildTooltip(TooltipBuilder builder)
        {
            var title = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermItemName(_instancedItem.ItemData), _instancedItem.ItemData.itemName);
            string destructionPowerTitle = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.DestructionPower));
            string attackSpeed = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.AttackSpeed));
            string critChance = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritChance));
            string critModifier = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritModifier));
            string range = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Range));
            string lifeSteal = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.LifeSteal));
            string dps = TranslationUtil.GetTermTranslationSafe("Item_Stat_DPS");
            string scaling = TranslationUtil.GetTermTranslationSafe("Item_Stat_Scaling");
            string blockDamage = TranslationUtil.GetTermTranslationSafe("Item_Stat_Block_Damage");
            string cooldown = TranslationUtil.GetTermTranslationSafe("Item_Stat_Cooldown_Block");
            string killCount = TranslationUtil.GetTermTranslationSafe("Weapon_KillCount");
            string secondaryStatsLabel = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.SecondaryStats));

            builder.AddItem(_instancedItem, true);
            builder.AddLine(title, UILineStyle.Title);
            var keyTags = _instancedItem.ItemData.ListKeyTag();
            builder.AddLine(Utilities.TagString(keyTags), UILineStyle.Subtitle);

            // Shared by both branches: static powerups with their display mode, then dynamic
            // powerup lines, native resolver lines and an upgrade line when the item is
            // upgradeable. A missing upgrade term falls back to a single space.
            void AddPowerupLines()
            {
                builder.AddSpacer(16);

                foreach (var powerup in _instancedItem.ItemData.powerups)
                {
                    var powerupTitle = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()), powerup.powerupStatID.ToString());
                    StatDisplayMode displayMode = Powerup.GetDisplayMode(powerup.powerupStatID);
                    builder.AddFormattedStatLine(powerupTitle, powerup, displayMode);
                }

                if (_instancedItem.ItemData.dynamicPowerups != null && _instancedItem.ItemData.dynamicPowerups.Count > 0)
                {
                    foreach (var powerup in _instancedItem.ItemData.dynamicPowerups)
                    {
                        var powerupTitle = TranslationUtil.GetTermTranslationItemDynamicPowerUp(powerup, null);
                        builder.AddLine(powerupTitle);
                    }
                }

                if (_instancedItem.ItemData.nativeResolvers != null && _instancedItem.ItemData.nativeResolvers.Count > 0)
                {
                    foreach (var powerup in _instancedItem.ItemData.nativeResolvers)
                    {
                        var powerupTitle = powerup.GetDescription((PowerUpStatID) 0);
                        builder.AddLine(powerupTitle);
                    }
                }

                if (_instancedItem.ItemData.isUpgradeable)
                {
                    var upgradeDescription = TranslationUtil.GetTermTranslationSafe("Item_Upgrade_" + _instancedItem.ItemData.ItemID.ToString(), " ");

                    builder.AddLine(upgradeDescription);
                }
            }

            bool isWeapon = _instancedItem.ItemData is InventoryWeaponData;

            if (isWeapon)
            {
                var weaponData = (InventoryWeaponData) _instancedItem.ItemData;
                var statProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
                // Tiered values are the base stats for this rarity. The stat provider values
                // include the instance's modifiers, so each line shows the final value, the bonus
                // as the difference, and the base.
                var tieredDmg = InventoryItemData.GetTieredDamage(weaponData.damage, _instancedItem.Rarity);
                var tieredAtkSpd = InventoryItemData.GetTieredValue(weaponData.attackSpeed, _instancedItem.Rarity);
                var tieredCritChance = InventoryItemData.GetTieredValue(weaponData.critChance, _instancedItem.Rarity);
                var tieredCritMod = InventoryItemData.GetTieredValue(weaponData.critModifier, _instancedItem.Rarity);
                var tieredBlock = InventoryItemData.GetTieredBlock(weaponData.blockValues, _instancedItem.Rarity);
                _instancedItem.GetIntrinsicStat(ItemStatID.ItemMxDamage, out float intrinsicMaxDamage);
                var wepDmg = statProvider.GetWeaponDamage(weaponData, _instancedItem.Rarity, _instancedItem);
                var wepAtkSpd = statProvider.GetWeaponAttackSpeed(weaponData, _instancedItem.Rarity, _instancedItem);
                var wepCritChance = statProvider.GetWeaponCritChance(weaponData, _instancedItem.Rarity, _instancedItem);
                var wepCritMod = statProvider.GetWeaponCritModifier(weaponData, _instancedItem.Rarity, _instancedItem);
                var wepBlock = statProvider.GetShieldBlockValue(weaponData, _instancedItem.Rarity, _instancedItem);
                var wepProjNum = statProvider.GetWeaponProjectiles(weaponData, _instancedItem.Rarity, _instancedItem);

                builder.AddSpacer(16);

                if (!weaponData.isShieldItem)
                {
                    // Weapon damage sundry
                    builder.AddStatLine(destructionPowerTitle, wepDmg, wepDmg - tieredDmg.baseDamage, "", tieredDmg.baseDamage, true, WeaponStatType.Damage, wepProjNum, intrinsicMaxDamage);
                    builder.AddScalingDescriptionLine(scaling, tieredDmg);

                    // Attack speed is in seconds per attack (unit "s"), so DPS is damage divided
                    // by it: 20 damage at 0.5 s gives 40. The line is left out when the base
                    // attack speed is 0, since the base DPS would divide by it.
                    if (tieredAtkSpd != 0)
                    {
                        // DPS
                        builder.AddStatLine(dps, wepDmg / wepAtkSpd, (wepDmg - tieredDmg.baseDamage) / wepAtkSpd, "", tieredDmg.baseDamage / tieredAtkSpd, true, WeaponStatType.DPS, wepProjNum, intrinsicMaxDamage);
                    }

                    // Crit chance stuff
                    float critChanceBonus = wepCritChance - tieredCritChance;
                    // Crit values are fractions, shown multiplied by 100, so 0.15 reads as 15%.
                    builder.AddStatLine(critChance, wepCritChance * 100, critChanceBonus * 100, "%", tieredCritChance * 100, true, WeaponStatType.CritChance);
                    float critModBonus = wepCritMod - tieredCritMod;
                    builder.AddStatLine(critModifier, wepCritMod * 100, critModBonus * 100, "%", tieredCritMod * 100, true, WeaponStatType.CritModifier);

                    TooltipBuilder.AppendDetailedStatLine(range, StatDisplayMode.Flat, builder, weaponData.range, _instancedItem, null, ItemStatID.Range, true, statProvider, WeaponStatType.Range);

                    TooltipBuilder.AppendDetailedStatLine(lifeSteal, StatDisplayMode.Percent, builder, weaponData.lifeSteal, _instancedItem, null, ItemStatID.LifeSteal, true, statProvider, WeaponStatType.LifeSteal);

                    TooltipBuilder.AppendDetailedStatLine(secondaryStatsLabel, StatDisplayMode.Percent, builder, weaponData.secondaryStats, _instancedItem, null, ItemStatID.SecondaryStats, true, statProvider, WeaponStatType.CritChance);

                    List<ItemPowerUp> powerUps = new List<ItemPowerUp>();
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, powerUps, ItemStatID.ItemMnDamage, true, WeaponStatType.MinDamage); // Min damage
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, powerUps, ItemStatID.ItemMxDamage, true, WeaponStatType.MaxDamage); // Max damage
                    TooltipBuilder.AppendStatLine(builder, _instancedItem, powerUps, ItemStatID.ElementalStrength, true, WeaponStatType.ElementalStrength); // Element scale
                }
                else
                {
                    float blockBonus = wepBlock - tieredBlock.value;
                    // Shields show only block damage, cast to whole numbers for the value and the
                    // base, with the bonus kept as a float.
                    builder.AddStatLine(blockDamage, (int) wepBlock, blockBonus, " " + destructionPowerTitle, (int) tieredBlock.value, true, WeaponStatType.BlockDmg);

                } // weapon stats

                // Shields label this line as the block cooldown. The bonus is the absolute
                // difference, so a base of 1.2 s and a final value of 1.0 s show a bonus of 0.2.
                builder.AddStatLine(weaponData.isShieldItem ? cooldown : attackSpeed, wepAtkSpd, Math.Abs(wepAtkSpd - tieredAtkSpd), "s", tieredAtkSpd, true, WeaponStatType.AttackSpeed);

                AddPowerupLines();

                if (_characterStatProvider == null)
                {
                    _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
                }

                // The kill-count line appears only for temp items. It needs either a kill-count
                // weapon or an OgreForm perk on the character whose categories include one of this
                // item's tags.
                bool charHaveKillIcon = _characterStatProvider.CharacterData.perks.Any(p => p.perkType == CharacterPerk.PerkType.OgreForm && p.categories.Any(category => this._instancedItem.HasTag(category)));
                bool isKillCountWeaponOrCategory = weaponData.IsKillCount() || charHaveKillIcon;
                if (_isTempItem && isKillCountWeaponOrCategory)
                {
                    builder.AddSpacer(0);
                    builder.AddLine(killCount, ItemKillCount, UILineStyle.Custom);
                }

            }
            else
            {
                AddPowerupLines();
            }

            // The translated item description is used when its term exists, and each behaviour
            // routine adds its own description. If neither added a line, GetTermDescription is
            // still called once as the fallback.
            if (_instancedItem.ItemData.hasDescription)
            {
                bool hasTranslation = false;

                if (TranslationUtil.HasI2Key(I2TermsUtility.GetItemDescription(_instancedItem.ItemData.ItemID)))
                {
                    string description = TranslationUtil.GetTermDescription(_instancedItem.ItemData, _instancedItem);
                    builder.AddLine(description, UILineStyle.Description);
                    hasTranslation = true;
                }

                if (_instancedItem.ItemData.behaviourRoutines != null && _instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var powerup in _instancedItem.ItemData.behaviourRoutines)
                    {
                        var description = TranslationUtil.GetTermDescription(powerup);
                        builder.AddLine(description, UILineStyle.Description);
                        hasTranslation = true;
                    }
                }

                if (!hasTranslation)
                {
                    var description = TranslationUtil.GetTermDescription(_instancedItem.ItemData, _instancedItem);
                    builder.AddLine(description, UILineStyle.Description);
                }
            }

            // Each consumable routine's text is looked up under "ROUTINE_" plus its key, with a
            // "_PLURAL" variant only when that term exists. The routine's own description is the
            // fallback for both.
            if (_instancedItem.ItemData.isConsumable)
            {
                foreach (ParameterizedRoutine r in _instancedItem.ItemData.routines)
                {
                    if (r.routine != null)
                    {
                        var key = "ROUTINE_" + r.routine.i2Key;
                        var pluralKey = key + "_PLURAL";
                        var defaultDescription = r.routine.Description(r);

                        var descriptionString = TranslationUtil.GetTermTranslationSafe(key, defaultDescription);
                        var pluralDescriptionString = TranslationUtil.HasI2Key(pluralKey) ? TranslationUtil.GetTermTranslationSafe(pluralKey, defaultDescription) : null;

                        builder.AddLine(r.routine.Description(r, descriptionString, pluralDescriptionString));
                    }

                }
            }
        }

        /// <summary>
        /// Raising these events runs the light handlers that AddEventLight subscribed in Awake.
        /// </summary>
        public void EmitOnInternalHideTooltip() => OnInternalHideTooltip?.Invoke();
        public void EmitOnInternalShowTooltip() => OnInternalShowTooltip?.Invoke();

        /// <summary>
        /// The tooltip x is the larger of the bounds anchor x and the sum of three local positions:
        /// the tooltip position object, this object's parent and that parent's parent. The y and z
        /// come from the anchor. With a sum x of 0.8 and an anchor x of 0.6, x becomes 0.8.
        /// </summary>
        public Vector3 GetPositionShowToolTip()
        {
            var localPositionRealTransform = this.transform.parent;

            var realxPosition = (posShowToolTipObj.transform.localPosition + localPositionRealTransform.localPosition + localPositionRealTransform.parent.localPosition).x;
            var xPosition = realxPosition > localPositionTooltipTransform.x ? realxPosition : localPositionTooltipTransform.x;
            var yPosition = localPositionTooltipTransform.y;
            var zPosition = localPositionTooltipTransform.z;

            var returnData = new Vector3(xPosition, yPosition, zPosition);

            return returnData;
        }

        /// <summary>
        /// Completes any running shake so the item is back in place, then starts a new one. Repeated failures
        /// restart the shake instead of stacking.
        /// </summary>
        public void PlayErrorFeedback()
        {
            if (_sequence != null)
            {
                _sequence.Kill(true);
                _sequence = null;
            }

            _sequence = DOTween.Sequence();

            _sequence.Append(Shake());

            _sequence.Play();
        }

        /// <summary>
        /// Shakes this slot's own transform, not the model, using the configured duration, strength
        /// and vibrato.
        /// </summary>
        private Tween Shake()
        {
            return transform.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato);
        }

        /// <summary>
        /// The three methods below do nothing without a buy button. ButtonBuyEnter presses button
        /// 0, the value HandleOnClick treats as a purchase.
        /// </summary>
        public void ButtonBuyHover()
        {
            if (!HaveBuyButton) return;
            buyButton.MouseEnter();
        }

        public void ButtonBuyExit()
        {
            if (!HaveBuyButton) return;
            buyButton.MouseExit();
        }

        public void ButtonBuyEnter()
        {
            if (!HaveBuyButton) return;
            buyButton.MouseDown(0);
        }

        /// <summary>
        /// Plays or stops the rarity VFX. It is silent when SetItem made none or SetItemData
        /// destroyed it.
        /// </summary>
        public void OnShowVfxSmoke(bool isShow)
        {
            if (vfxObject)
            {
                var vfx = vfxObject.GetComponent<ParticleSystem>();

                if (isShow)
                {
                    vfx.Play();
                }
                else
                {
                    vfx.Stop();
                }
            }
        }

        public void SetLockTagAnimation(bool isLock)
        {
            if (isLock)
            {
                LockAnimation();
            }
            else
            {
                UnlockAnimation();
            }
        }

        /// <summary>
        /// Kills running tag, pin and button-parent sequences without completing them, so an
        /// interrupted unlock never reaches its hide callback. It then shows the tag and starts pin
        /// and tag from zero scale at the start position. The tag moves home over duration and
        /// grows in half that time, and the pin does the same after delayBetweenPinAndTag. With a
        /// duration of 0.4 and a delay of 0.1, the tag lands at 0.4 and the pin at 0.5.
        /// </summary>
        private void LockAnimation()
        {
            if (_pinSequence != null)
            {
                _pinSequence.Kill(false);
                _pinSequence = null;
            }

            if (_tagSequence != null)
            {
                _tagSequence.Kill(false);
                _tagSequence = null;
            }

            if (_buttonParentSequence != null)
            {
                _buttonParentSequence.Kill(false);
                _buttonParentSequence = null;
            }

            _tagSequence = DOTween.Sequence();
            _pinSequence = DOTween.Sequence();

            lockTagTransform.gameObject.SetActive(true);

            lockTagAnimationSetup.tagTransform.localScale = Vector3.zero;
            lockTagAnimationSetup.tagTransform.localPosition = lockTagAnimationSetup.startLockPosition;

            lockTagAnimationSetup.pinTransform.localScale = Vector3.zero;
            lockTagAnimationSetup.pinTransform.localPosition = lockTagAnimationSetup.startLockPosition;

            _tagSequence.Append(
            lockTagAnimationSetup.tagTransform.DOLocalMove(Vector3.zero, lockTagAnimationSetup.duration)
            );

            _tagSequence.Join(
            lockTagAnimationSetup.tagTransform.DOScale(Vector3.one, lockTagAnimationSetup.duration / 2)
            );

            // A tween with an empty setter changes nothing and serves only as a wait of
            // delayBetweenPinAndTag seconds.
            _pinSequence.Append(
            DOTween.To(() => 0f, value => { return; }, 1, lockTagAnimationSetup.delayBetweenPinAndTag)
            );

            _pinSequence.Append(
            lockTagAnimationSetup.pinTransform.DOLocalMove(Vector3.zero, lockTagAnimationSetup.duration)
            );

            _pinSequence.Join(
            lockTagAnimationSetup.pinTransform.DOScale(Vector3.one, lockTagAnimationSetup.duration / 2)
            );
        }

        /// <summary>
        /// Snaps pin and tag to rest, then moves each to the unlock target, waits a third of
        /// duration and shrinks it over half of duration. The tag starts after the delay and hides
        /// the tag object at the end. With a duration of 0.3 and a delay of 0.1, the pin finishes
        /// at 0.55 and the tag at 0.65.
        /// </summary>
        private void UnlockAnimation()
        {
            if (_pinSequence != null)
            {
                _pinSequence.Kill(false);
                _pinSequence = null;
            }

            if (_tagSequence != null)
            {
                _tagSequence.Kill(false);
                _tagSequence = null;
            }

            _tagSequence = DOTween.Sequence();
            _pinSequence = DOTween.Sequence();

            lockTagAnimationSetup.pinTransform.localScale = Vector3.one;
            lockTagAnimationSetup.pinTransform.localPosition = Vector3.zero;

            lockTagAnimationSetup.tagTransform.localScale = Vector3.one;
            lockTagAnimationSetup.tagTransform.localPosition = Vector3.zero;

            _pinSequence.Append(
            lockTagAnimationSetup.pinTransform.DOLocalMove(lockTagAnimationSetup.targetUnlockPosition, lockTagAnimationSetup.duration)
            );

            _pinSequence.Append(
            DOTween.To(() => 0f, value => { return; }, 1, lockTagAnimationSetup.duration / 3)
            );

            _pinSequence.Append(
            lockTagAnimationSetup.pinTransform.DOScale(Vector3.zero, lockTagAnimationSetup.duration / 2)
            );

            _tagSequence.Append(
            DOTween.To(() => 0f, value => { return; }, 1, lockTagAnimationSetup.delayBetweenPinAndTag)
            );

            _tagSequence.Append(
            lockTagAnimationSetup.tagTransform.DOLocalMove(lockTagAnimationSetup.targetUnlockPosition, lockTagAnimationSetup.duration)
            );

            _tagSequence.Append(
            DOTween.To(() => 0f, value => { return; }, 1, lockTagAnimationSetup.duration / 3)
            );

            _tagSequence.Append(
            lockTagAnimationSetup.tagTransform.DOScale(Vector3.zero, lockTagAnimationSetup.duration / 2)
            );

            // Hiding waits until the tag has shrunk. If LockAnimation kills this sequence first,
            // the callback never runs and the tag stays active.
            _tagSequence.AppendCallback(delegate
            {
                lockTagTransform.gameObject.SetActive(false);
            });
        }
        /// <summary>
        /// Set from SetItem's argument. It changes tooltip placement, collider creation and the
        /// grid-prefab root rule, and allows the kill-count tooltip line.
        /// </summary>
        private bool _isTempItem;
    }
}
