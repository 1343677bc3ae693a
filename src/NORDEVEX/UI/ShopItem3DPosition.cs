/*
 * Lays out a shop's 3D display and fades its spot light. SetupPosition pairs the serialized
 * container and item-slot transforms with positions from the given resolution data, places them,
 * and then checks the chest bounds. When the chest's left edge reaches the top container,
 * CheckMoveItemPosition pushes that container left, widens the Z spread, and recomputes target
 * world positions for three containers and five item slots. MovePosition then tweens those
 * transforms. The target positions live in _transformData, which ResetPosition clears. Until
 * SetupPosition has filled the runtime lists, ResetPosition and HandleOnExpansion do nothing.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX.UI
{
    public class ShopItem3DPosition : MonoBehaviour, IShopItem3DProvider
    {
        /// <summary>
        /// ResetPosition restores distanceFromMiddle to this value, replacing whatever the
        /// inspector or earlier expansions set.
        /// </summary>
        private float distanceFromMiddleOrigin = 0.6f;
        [SerializeField] private GameObject lightObject;

        /// <summary>
        /// These inspector lists supply each slot's transform and item; SetupPosition replaces
        /// their positions with resolution data by matching index.
        /// </summary>
        [SerializeField] private List<PositionShop3DData> _groupContainerSpawnPosition;
        [SerializeField] private List<PositionShop3DData> _listSpawnItem3DPosition;

        /// <summary>
        /// Runtime copies rebuilt by SetupPosition and read by every layout method.
        /// </summary>
        private List<PositionShop3DData> groupContainerSpawnPosition = new();
        private List<PositionShop3DData> listSpawnItem3DPosition = new();
    
        [SerializeField] private Vector2 _minMaxAxisX;
        [SerializeField] private Vector2 _minMaxAxisZ;
        /// <summary>
        /// Z gap between the middle container and the wing slots. Each expansion adds
        /// intervalAddDistance only while the gap is below the max, so it can end one step past it.
        /// For example, 0.6 with a step of 0.25 and a max of 1.0 goes to 0.85, then 1.1, then
        /// stops.
        /// </summary>
        [SerializeField] private float distanceFromMiddle;
        [SerializeField] private float intervalAddDistance;
        [SerializeField] private float _maxDistanceFromMiddle;

        [SerializeField] private float _offsetCenterAxisZ;

        [SerializeField] private NORDEVEX.DynamicChestController _dynamicChestController;

        [Header("Spot Light")]
        [SerializeField] private Vector3 offsetLightObjectPosition;
        [SerializeField] private Vector3 offsetLightObjectRotation;
        [SerializeField] private float targetIntensity;
        
        /// <summary>
        /// Filled from resolution data and used as clamps in world space.
        /// </summary>
        private Vector2 minMaxAxisX;
        private Vector2 minMaxAxisZ;
        private float offsetCenterAxisZ;

        /// <summary>
        /// Target world position per transform; GetTransformData falls back to the live position
        /// for any transform not stored yet.
        /// </summary>
        private Dictionary<Transform, Vector3> _transformData = new Dictionary<Transform, Vector3>();
        
        [SerializeField] private float durationTween = 0.5f;
        [SerializeField] private Ease ease = Ease.OutCubic;

        [SerializeField] private float durationLight = 0.5f;
        
        private bool isScaleSpawnItem;
        private float maxDistanceFromMiddle;
        /// <summary>
        /// Subtracted from unit scale on every axis, so 0.2 gives item scale 0.8.
        /// </summary>
        private float scaleSpawnItem;

        /// <summary>
        /// The running fade; StartLight and EndLight kill it before starting another so two tweens
        /// never drive intensity at once.
        /// </summary>
        private Sequence _lightSequence;
        
        public List<PositionShop3DData> GroupListItemSpawnPosition => groupContainerSpawnPosition;
        public List<PositionShop3DData> Items3DPositionSpawn => listSpawnItem3DPosition;

        public GameObject LightObject
        {
            get { return lightObject; }
        }

        /// <summary>
        /// Fetches the Light component on each access, or returns null when no light object is
        /// assigned.
        /// </summary>
        public Light Light
        {
            get
            {
                if (lightObject == null)
                {
                    return null;
                }

                return lightObject.GetComponent<Light>();
            }
        }

        public Vector3 OffsetLightPosition => offsetLightObjectPosition;
        public Vector3 OffsetLightRotation => offsetLightObjectRotation;

        /// <summary>
        /// Every index in the inspector lists needs a matching entry in the resolution position
        /// lists, otherwise the indexer throws.
        /// </summary>
        public void SetupPosition(ResolutionDefinition data)
        {
            scaleSpawnItem = data.shopRatioScale;
            groupContainerSpawnPosition.Clear();
            listSpawnItem3DPosition.Clear();

            for (int i = 0; i < _groupContainerSpawnPosition.Count; i++)
            {
                var position = new PositionShop3DData()
                {
                    transform = _groupContainerSpawnPosition[i].transform,
                    position = data.shopItem3DPositions.listPositionContainItemShop3D[i],
                    item = _groupContainerSpawnPosition[i].item
                };
                groupContainerSpawnPosition.Add(position);
            }

            for (int i = 0; i < _listSpawnItem3DPosition.Count; i++)
            {
                var position = new PositionShop3DData()
                {
                    transform = _listSpawnItem3DPosition[i].transform,
                    position = data.shopItem3DPositions.listPositionItemShop3D[i],
                    item = _listSpawnItem3DPosition[i].item
                };
                listSpawnItem3DPosition.Add(position);
            }

            minMaxAxisX = data.shopItem3DPositions.minMaxAxisX;
            minMaxAxisZ = data.shopItem3DPositions.minMaxAxisZ;
            offsetCenterAxisZ = data.shopItem3DPositions.offsetCenterAxisZ;
            maxDistanceFromMiddle = data.shopItem3DPositions.maxDistanceFromMiddle;
            
            // Applies the new local positions at once, then re-evaluates the chest bounds against
            // them.
            ResetPosition();
        }

        public event Action OnUpdatePosition;

        public void EmitOnUpdatePosition()
        {
            OnUpdatePosition?.Invoke();
        }

        /// <summary>
        /// Snaps every slot back to its resolution position and scale, restores the base gap, and
        /// drops all stored targets. The following check then rebuilds the layout if the chest is
        /// already wide enough to reach the top container.
        /// </summary>
        public void ResetPosition()
        {
            if (groupContainerSpawnPosition.Count == 0 && listSpawnItem3DPosition.Count == 0)
            {
                return;
            }

            foreach (var group in groupContainerSpawnPosition)
            {
                group.transform.localPosition = group.position;
            }

            foreach (var item in listSpawnItem3DPosition)
            {
                item.transform.localPosition = item.position;
                item.transform.localScale = Vector3.one - new Vector3(scaleSpawnItem, scaleSpawnItem, scaleSpawnItem);
            }

            distanceFromMiddle = distanceFromMiddleOrigin;

            _transformData.Clear();
            CheckMoveItemPosition();
        }

        /// <summary>
        /// Sets world-space pose directly, with no tween.
        /// </summary>
        public void SetLightObject(Vector3 position, Quaternion rotation)
        {
            if (LightObject)
            {
                LightObject.transform.position = position;
                LightObject.transform.rotation = rotation;
            }
        }


        public void StartLight()
        {
            if (Light)
            {
                // Activated before fading up so the fade is visible.
                LightObject.SetActive(true);

                if (_lightSequence != null)
                {
                    _lightSequence.Kill();
                    _lightSequence = null;
                }

                _lightSequence = SetLight(targetIntensity);
            }
        }

        public void EndLight()
        {
            if (Light)
            {
                if (_lightSequence != null)
                {
                    _lightSequence.Kill();
                    _lightSequence = null;
                }

                // Fades to zero, then deactivates the object when the tween completes.
                _lightSequence = SetLight(0f, false);
            }
        }

        /// <summary>
        /// The tween starts from the intensity read at call time, and OnComplete applies setActive.
        /// A fade-out killed by StartLight never runs OnComplete, which is why StartLight activates
        /// the object itself.
        /// </summary>
        private Sequence SetLight(float targetValue, bool setActive = true)
        {
            var seq = DOTween.Sequence();
            var currentValue = Light.intensity;

            var seqTween = DOTween.To(() => currentValue , x => Light.intensity = x, targetValue,
                durationLight).OnComplete(() => { LightObject.SetActive(setActive); });
            seq.Append(seqTween);

            return seq;
        }


        /// <summary>
        /// Starts the light dark and hidden; this needs lightObject assigned, because Light returns
        /// null without it.
        /// </summary>
        private void Awake()
        {
            Light.intensity = 0;
            LightObject.SetActive(false);
        }
        
        public void HandleOnExpansion()
        {
            if (groupContainerSpawnPosition.Count == 0 && listSpawnItem3DPosition.Count == 0)
            {
                return;
            }

            CheckMoveItemPosition();
        }

        /// <summary>
        /// The chest's left edge is center.x minus half of size.x; center 2 and size 4 give 0. With
        /// minMaxAxisX.y of 1.5 and the top container at -1, -1 + 1.5 = 0.5 exceeds 0, so the top
        /// container moves to -1.5. The group list needs at least three entries.
        /// </summary>
        private void CheckMoveItemPosition()
        {
            if (_dynamicChestController == null)
            {
                return;
            }
            var currentBounds = _dynamicChestController.CurrentBounds;

            Vector3 currentCenterPosition = currentBounds.center;
            var sideOfBounds = currentBounds.size.x;

            var currentOriginX = currentCenterPosition.x - sideOfBounds / 2;

            var target = groupContainerSpawnPosition[2].transform;

            // The first check records the current world position as the baseline that later checks
            // compare against.
            if (!_transformData.ContainsKey(target))
            {
                SetTransformData(target, target.position);
            }


            if (GetTransformData(target).x + minMaxAxisX.y > currentOriginX)
            {
                var targetPosition = new Vector3(currentOriginX - minMaxAxisX.y, GetTransformData(target).y, GetTransformData(target).z);
                SetTransformData(target, targetPosition);

                if (distanceFromMiddle < maxDistanceFromMiddle)
                {
                    distanceFromMiddle += intervalAddDistance;
                }

                ArrangePosition();

                // Listeners are told only after the new targets are stored and the tweens have
                // started.
                EmitOnUpdatePosition();
            }
        }

        /// <summary>
        /// Needs five item slots and three containers, read by fixed index.
        /// </summary>
        public void ArrangePosition()
        {
            if (listSpawnItem3DPosition.Count <= 0 && listSpawnItem3DPosition.Count <= 0)
            {
                return;
            }

            var rightWing = listSpawnItem3DPosition[0].transform;
            var bottomLeft = listSpawnItem3DPosition[1].transform;
            var top = listSpawnItem3DPosition[2].transform;
            var bottomRight = listSpawnItem3DPosition[3].transform;
            var leftWing = listSpawnItem3DPosition[4].transform;

            var containerRightWing = groupContainerSpawnPosition[0].transform;
            var containerMiddle = groupContainerSpawnPosition[1].transform;
            var containerTop = groupContainerSpawnPosition[2].transform;


            // Records the live position on each call, so the minimum-X clamp compares the current
            // X rather than an earlier target. With a minimum of -5, a container at -6 is moved to
            // -5.
            SetTransformData(transform: containerRightWing, position: containerRightWing.position);
            if (containerRightWing.position.x < minMaxAxisX.x)
            {
                var targetPosition = new Vector3(minMaxAxisX.x, containerRightWing.position.y,
                    containerRightWing.position.z);
                SetTransformData(containerRightWing, targetPosition);
            }

            // The middle container sits halfway in X between the right-wing and top containers,
            // and at the chest's Z center plus the offset.
            var avgAxisXPosition = (GetTransformData(containerRightWing).x + GetTransformData(containerTop).x) / 2;
            var middlePosition = new Vector3(avgAxisXPosition, containerMiddle.position.y, _dynamicChestController.CurrentBounds.center.z + offsetCenterAxisZ);
            SetTransformData(containerMiddle, middlePosition);
            
            
            // The slot's local X is added to the top container's target X as an offset; a local X
            // of 0.3 with top at -1.5 gives -1.2. Z is the middle plus the gap, clamped below the
            // maximum Z.
            var leftWingPosition = new Vector3(leftWing.localPosition.x + GetTransformData(containerTop).x, leftWing.position.y, GetTransformData(containerMiddle).z + distanceFromMiddle);
            SetTransformData(leftWing, leftWingPosition);
            
            if (GetTransformData(leftWing).z > minMaxAxisZ.y)
            {
                var leftWingPositionFix = new Vector3(leftWing.localPosition.x + GetTransformData(containerTop).x,
                    GetTransformData(leftWing).y, minMaxAxisZ.y);
                SetTransformData(leftWing, leftWingPositionFix);
            }

            // Mirrors the left wing on the other side of the middle, clamped above the minimum Z.
            var bottomLeftPosition = new Vector3(GetTransformData(containerTop).x, bottomLeft.position.y,
                GetTransformData(containerMiddle).z - distanceFromMiddle);
            SetTransformData(bottomLeft, position: bottomLeftPosition);
            if (GetTransformData(bottomLeft).z < minMaxAxisZ.x)
            {
                var bottomLeftPositionFix = new Vector3(bottomLeft.localPosition.x + GetTransformData(containerTop).x,
                    GetTransformData(bottomLeft).y, minMaxAxisZ.x);
                SetTransformData(bottomLeft, bottomLeftPositionFix);
            }

            // The right-wing and bottom-right slots keep their X and Y and take the Z of
            // bottom-left and left wing, so the pairs line up.
            var rightWingPosition = new Vector3(rightWing.position.x, rightWing.position.y, GetTransformData(bottomLeft).z);
            SetTransformData(rightWing, rightWingPosition);

            var bottomRightPosition = new Vector3(bottomRight.position.x, bottomRight.position.y, GetTransformData(leftWing).z);
            SetTransformData(bottomRight, bottomRightPosition);

            MovePosition();
        }

        /// <summary>
        /// Tweens every stored transform toward its target, including transforms whose target did
        /// not change.
        /// </summary>
        private void MovePosition()
        {
            foreach (var transformData in _transformData)
            {
                transformData.Key.DOMove(transformData.Value, durationTween).SetEase(ease: ease);
            }
        }

        /// <summary>
        /// Adds the target or overwrites it, so each transform holds one target.
        /// </summary>
        private void SetTransformData(Transform transform, Vector3 position)
        {
            if (!_transformData.ContainsKey(transform))
            {
                _transformData.Add(transform, position);
            }
            else
            {
                _transformData[transform] = position;
            }
        }

        private Vector3 GetTransformData(Transform transform)
        {
            if (_transformData.ContainsKey(transform))
            {
                return _transformData[transform];
            }

            return transform.position;
        }
    }
}
