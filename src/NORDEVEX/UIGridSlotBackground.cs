/*
 * Keeps a grid slot's background sprite in step with its Free, Used or Locked state, and makes
 * highlight frames as children of the slot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX {
    public class UIGridSlotBackground : MonoBehaviour
    {
        [SerializeField]
        private Image backgroundImage;
        
        [SerializeField]
        private Color colorBackgroundFree;

        [SerializeField]
        private Color colorBackgroundUsed;
        
        [SerializeField]
        private Sprite spriteLocked;
        
        [SerializeField]
        private Sprite spriteFree;
        
        [SerializeField]
        private Sprite spriteUsed;
        
        

        [SerializeField]
        private global::InventoryHighlight inventoryHighlight;

        private SlotState _state;

        public SlotState State
        {
            get => _state;
            set
            {

                // The sprite is refreshed only when the state changes, so assigning the value it
                // already has, including the enum default at start, leaves the sprite as it is.
                if (_state != value)
                {
                    _state = value;
                    UpdateState();
                }
                
            }
        }

        private void UpdateState()
        {

            // A state other than the three listed leaves the current sprite unchanged.
            switch (_state)
            {

                case SlotState.Free:

                    backgroundImage.sprite = spriteFree;

                    break;

                case SlotState.Used:
                    
                    backgroundImage.sprite = spriteUsed;

                    break;

                case SlotState.Locked:
                    
                    backgroundImage.sprite = spriteLocked;

                    break;

            }
            

        }

        public global::InventoryHighlight CreateHighlightFrame()
        {
            // Each call clones the highlight prefab under this slot and returns the new copy to
            // the caller.
            return Instantiate(inventoryHighlight, gameObject.transform);

        }


    }
}
