/*
 * Moves the selection through a context menu's buttons from navigation input, but only while the
 * inventory is open and the item-set region is active. Update first seeds the selected index to
 * the last button once any buttons exist. It then steps the index by the vertical navigation value
 * and blocks further steps until the DelayMove coroutine clears isMoving. Select clicks the chosen
 * button, and Back closes the menu and restores the grid highlight. Both reset isIdBtn, so the
 * next opening seeds the index again.
 */
using System.Collections;
using System.Collections.Generic;
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using VContainer;

namespace NORDEVEX {
    public class InventoryContextMenuMovement : MonoBehaviour {
        private IInventoryMovement _inventoryMovement;

        private IInventoryManager _inventoryManager;

        private UIContextMenu contextMenu;

        private IInventoryHighlighter highlighter;

        private ICursorManager _cursorManager;
        // Start is called before the first frame update
        void Start() {
            // The dependencies are resolved in Start, so Update relies on Start having run first.
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            highlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            contextMenu = UIContextMenu.Instance;
        }

        /// <summary>
        /// Index into contextMenu.ListBtn of the button that is currently selected.
        /// </summary>
        int idBtn;

        /// <summary>
        /// True while DelayMove is waiting, which stops holding a direction from moving more than
        /// one step per delay.
        /// </summary>
        private bool isMoving;

        /// <summary>
        /// Whether idBtn has been seeded for the menu that is open now.
        /// </summary>
        private bool isIdBtn;

        // Update is called once per frame
        void Update() {

            if (_inventoryManager.InventoryState != InventoryState.Inventory)
            {
                return;
            }
        
            if (_inventoryMovement.CurrentRegion != Region.Item_Set)
            {
                return;
            }
            
            if (!isIdBtn)
            {
                // If the list is still empty, isIdBtn stays false and seeding is tried again next
                // frame. With 3 buttons, the index starts at 2.
                if ( contextMenu.ListBtn.Count > 0)
                {
                    idBtn = contextMenu.ListBtn.Count - 1;
                    isIdBtn = true;
                }
                
            }

            if (global::Utilities.GetNavigationVector() != Vector2Int.zero)
            {
                if (isMoving)
                {
                    return;
                }
                var pos = global::Utilities.GetNavigationVector();
                
                
                MoveHighlightContextMenu(pos);
                // The coroutine starts after the move, so the next step waits TimeDelayMovement
                // seconds.
                StartCoroutine( DelayMove(_inventoryMovement.TimeDelayMovement));

            }
            
            // A true UsingKey blocks Select for this frame, and the else branch clears it before
            // Back is checked.
            if( UIGetInputRewired.Instance.GetButtonDown( "Select" ) && !_inventoryMovement.UsingKey ) {

               
                // The menu is closed right after the click, and isIdBtn is reset so the next
                // opening starts from the last button again.
                contextMenu.ListBtn[idBtn].EmitOnClick();

                isIdBtn = false;
                isMoving = false;
                highlighter.ActiveContextMenu( false );
               
            }
            else
            {
                _inventoryMovement.UsingKey = false;
            }

            if ( UIGetInputRewired.Instance.GetButtonDown( "Back" ) && !_inventoryMovement.UsingKey ) {

                isIdBtn = false;
                isMoving = false;
                highlighter.ActiveContextMenu( false );

                // Keyboard or controller focus goes back to the highlighted cell, while mouse
                // control rebuilds the highlight from the pointer.
                if ( _cursorManager.GameControlState != ControlState.Mouse ) {
                    highlighter.OnHighlightCell();
                }
                else {
                    highlighter.UpdateHighlight( Input.mousePosition );
                }
                return;
            }
            else
            {
                _inventoryMovement.UsingKey = false;
            }

        }

        private void MoveHighlightContextMenu(Vector2Int pos)
        {

            // Up (y = 1) lowers the index. With idBtn 2, up gives 1, and down gives 3, which the
            // checks below clamp to Count - 1.
            idBtn = -pos.y + idBtn;
            
            if (idBtn < 0)
            {
                idBtn = 0;
            }

            if (idBtn > contextMenu.ListBtn.Count - 1 )
            {
                idBtn = contextMenu.ListBtn.Count - 1;
            }
            contextMenu.SetButtonSelected(contextMenu.ListBtn[idBtn]);
            
        }
        

        /// <summary>
        /// Holds isMoving true for timeDelay seconds of scaled time.
        /// </summary>
        private IEnumerator DelayMove(float timeDelay)
        {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }
        
        
    }
}
