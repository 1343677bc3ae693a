/*
 * Builds a copy of the character's inventory grid on an overlay canvas and animates its unlocked
 * cells and placed items into view. ShowInventoryGridEndGame starts a chain of three coroutines:
 * grid setup, a cell reveal by column, then item placement with a scale-up. Each coroutine is
 * stored in its own field so Reset can stop whichever one is running. While the grid shows, the
 * overlay camera is switched to orthographic and a directional light is turned on; Reset destroys
 * the clone and restores both. Reset runs from the public destroy call and from the state events
 * subscribed in Awake whenever the game leaves the end screens.
 */
using System.Collections;
using System.Collections.Generic;
using NORDEVEX.FSM;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class GridEndGameController : MonoBehaviour
    {
        [Header("Set Up Grid When Game End")]
        [SerializeField] private UnityEngine.Camera cameraOverlay;
        /// <summary>
        /// Overlay camera's orthographic flag as read in Awake, written back by ResetCameraOverlay.
        /// </summary>
        private bool _defaultCameraProjection;
        [SerializeField] private Light directionLight;
        
        /// <summary>
        /// Canvas-local point the grid is laid out from; ShowInventoryGrid subtracts half a cell in
        /// x and steps down one cell per row in y from it.
        /// </summary>
        [SerializeField] Vector2 anchorPos = new Vector2(325f, 200f);
        [SerializeField] public Vector3 rotation = new Vector3(-90f, 0f, 0f);
        /// <summary>
        /// Scale applied to the clone; its x and z are also used as the on-screen cell width and
        /// height when positioning, e.g. 100 means 100 canvas units per cell.
        /// </summary>
        [SerializeField] public Vector3 localScale = new Vector3(100f, 100f, 100f);
        
        [SerializeField] float delayShowGrid = 0.5f;
        [SerializeField] float delayShowCell = 0.15f;
        [SerializeField] float durationShowCellTween = 0.2f;
        [SerializeField] float delayStartShowItem = 0.2f;
        [SerializeField] float delayShowEachItem = 0.15f;
        [SerializeField] float itemScaleUpDuration = 0.15f;
        [SerializeField] Ease itemScaleUpEase = Ease.OutBounce;
        
        [SerializeField] private RectTransform canvasCamera;
        [SerializeField] private InventoryGridUIGameOver inventoryGrid;
        [SerializeField] private SetupCellShow setupCellShow;
        
        // internal service provider
        private ICharacterStatProvider _characterStatProvider;
        
        /// <summary>
        /// Live clone; while set, ShowInventoryGrid won't build a second one. Reset destroys it
        /// without clearing the field, and Unity's destroyed-object comparison then reads it as
        /// null.
        /// </summary>
        private InventoryGridUIGameOver _inventoryGridClone;
        
        private Coroutine _coroutineShowGrid;
        private Coroutine _coroutineShowCell;
        private Coroutine _coroutineShowItem;
        
        /// <summary>
        /// Set when a show starts and cleared by Reset; the state handlers only reset when this is
        /// true.
        /// </summary>
        private bool _active;
        
        void Awake()
        {
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            // Cached before ShowInventoryGrid forces orthographic, so the original projection can
            // be restored.
            _defaultCameraProjection = cameraOverlay.orthographic;
            
            var masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;
            masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;
            
            var gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            // A run ending tears down the grid if it is showing.
            gameStateProvider.OnRunEnd += () =>
            {
                if (IsGridActive())
                {
                    Reset();
                }
            };
        }
        
        void HandleMasterGameStateDidChange(MasterGameState masterGameState) {
            if (masterGameState != MasterGameState.Game && IsGridActive()) {
                Reset();
            }
        }

        private bool IsGridActive() => _active;
        
        void HandleStateEnter(StateID stateID)
        {
            // The grid survives RunSummary and GameOver; entering any other state while it is
            // shown resets it.
            if (stateID != StateID.RunSummary && stateID != StateID.GameOver && IsGridActive())
            {
                Reset();
            }
        }
        
        public void ShowInventoryGridEndGame()
        {
            // Only the outer coroutine's handle is stored here; the nested cell and item
            // coroutines store their own.
            _coroutineShowGrid = StartCoroutine(ShowInventoryGrid());
        }

        private IEnumerator ShowInventoryGrid()
        {
            _active = true;
            if (cameraOverlay != null) {
                cameraOverlay.orthographic = true;
            }
            if (directionLight != null) {
                directionLight.gameObject.SetActive(true);
            }
            // Realtime wait, unaffected by Time.timeScale; the cell and item waits below use
            // scaled time.
            yield return new WaitForSecondsRealtime(delayShowGrid);

            // Builds only once: with a clone already present, a repeat call just re-enables the
            // camera mode and light.
            if (_inventoryGridClone == null && inventoryGrid != null && _characterStatProvider.InventoryGrid != null)
            {
                var characterInventoryGrid = _characterStatProvider.InventoryGrid.GetComponent<InventoryGrid>();
                var placedItems = characterInventoryGrid.PlacedItems;
                var width = characterInventoryGrid.GridWidth;
                var height = characterInventoryGrid.GridHeight;

                // With defaults (anchor 325,200, scale 100) and height 4: posX = 325 - 50 = 275,
                // posY = 200 - 400 + 50 = -150.
                var posX = anchorPos.x - localScale.x / 2;
                var posY = anchorPos.y - localScale.z * height + localScale.z / 2;
                var posBegin = new Vector3(posX, posY, 0);
                
                _inventoryGridClone = Instantiate(inventoryGrid, canvasCamera);
                _inventoryGridClone.DurationShowCellTween = durationShowCellTween;
                _inventoryGridClone.SetupCellShow = setupCellShow;
                _inventoryGridClone.CreateGrid(width, height);

                // calculate offset to position the grid correctly
                int offsetX = width;
                int offsetY = 0;
                // Finds the leftmost unlocked column (smallest x) and the highest unlocked row
                // (largest y) so the clone is shifted to line up its unlocked area with the
                // anchor. If no cell is unlocked, offsetX stays width and offsetY stays 0.
                for (int x = width - 1; x >= 0; x--)
                {
                    for (int y = 0; y < height; y++)
                    {
                        var position = new Vector2Int(x, y);
                        var eachCell = characterInventoryGrid.Grid[position];
                        if(eachCell.IsLocked ) continue;
                        if (x < offsetX)
                        {
                            offsetX = x;
                        }

                        if (y > offsetY)
                        {
                            offsetY = y;
                        }
                    }
                }
                // Example: width 5, height 4, unlocked cells in x 2–4 and y 0–2 give offsetX 2 and
                // offsetY 2, so (275,-150) moves by (-200,100) to (75,-50).
                _inventoryGridClone.transform.localPosition = posBegin + new Vector3(offsetX * -localScale.x, (height-1-offsetY) * localScale.z, 0);
                _inventoryGridClone.transform.localScale = localScale;
                _inventoryGridClone.transform.localRotation = Quaternion.Euler(rotation);
                
                // The outer coroutine finishes right after this, so Reset has to stop this handle
                // separately.
                _coroutineShowCell = StartCoroutine(ShowInventoryGridItem());
                IEnumerator ShowInventoryGridItem()
                {
                    // Reveals columns right to left, top row first in each, waiting delayShowCell
                    // after every column even when it had no unlocked cell.
                    for (int x = width - 1; x >= 0; x--)
                    {
                        for (int y = height -1; y >= 0; y--)
                        {
                            var position = new Vector2Int(x, y);
                            var eachCell = characterInventoryGrid.Grid[position];
                            if(eachCell.IsLocked) continue;
                            // Locked cells are skipped, so the clone opens only the cells unlocked
                            // on the character's grid.
                            _inventoryGridClone.UnlockCell(position, () =>
                            {
                            });
                        }

                        yield return new WaitForSeconds(delayShowCell);
                    }

                    _coroutineShowCell = null;
                    
                    // Item placement starts only after every column has been revealed.
                    _coroutineShowItem = StartCoroutine(ShowInventoryItem());
                }

                IEnumerator ShowInventoryItem()
                {
                    if (placedItems.Count > 0)
                    {
                        foreach (var each in placedItems)
                        {
                            // Copies each item into the clone at the same origin and direction.
                            _inventoryGridClone.PlaceItem(each.InstancedItem, each.GridOrigin, each.Direction, false, false);
                        }
                        yield return new WaitForSeconds(delayStartShowItem);
                        // Iterates the clone's own placed items, so each scale-up targets the
                        // copies, one every delayShowEachItem; an item without a
                        // GridItemController gets no tween and no wait.
                        foreach (var each in _inventoryGridClone.PlacedItems)
                        {
                            // Show Scale Animation
                            var gridItemController = each.GetComponentInChildren<GridItemController>();
                            if (gridItemController)
                            {
                                gridItemController.OriginTransform.transform.DOScale(Vector3.one, itemScaleUpDuration).SetEase(itemScaleUpEase);
                                yield return new WaitForSeconds(delayShowEachItem);
                            }
                        }
                    }

                    _coroutineShowItem = null;
                }
            }
            
            _coroutineShowGrid = null;
        }

        public void ResetCameraOverlay() {
            if (cameraOverlay != null) {
                cameraOverlay.orthographic = _defaultCameraProjection;
            }
        }

        public void DisableInventoryLight() {
            if (directionLight != null) {
                directionLight.gameObject.SetActive(false);
            }
        }
        
        public void DestroyInventoryGrid()
        {
            Reset();
        }

        /// <summary>
        /// Every step is guarded, so calling it with nothing shown only restores the camera
        /// projection and turns the light off. Unity also calls a method with this name in the
        /// editor when the component is added or reset.
        /// </summary>
        void Reset()
        {
            _active = false;
            if (_inventoryGridClone != null)
            {
                // Destroy takes effect at the end of the frame.
                Destroy(_inventoryGridClone.gameObject);
            }

            if (_coroutineShowGrid != null)
            {
                StopCoroutine(_coroutineShowGrid);
                _coroutineShowGrid = null;
            }

            if (_coroutineShowCell != null)
            {
                StopCoroutine(_coroutineShowCell);
                _coroutineShowCell = null;
            }

            if (_coroutineShowItem != null)
            {
                StopCoroutine(_coroutineShowItem);
                _coroutineShowItem = null;
            }
            
            ResetCameraOverlay();
            DisableInventoryLight();
        }
    }
}
