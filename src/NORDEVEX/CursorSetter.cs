/*
 * Swaps the software cursor texture between default, hand and grab. It forces grab while an
 * inventory drag is in progress and ignores all requests while locked.
 */
using NORDEVEX;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class CursorSetter : MonoBehaviour, ICursorSetterManager
    {
        [SerializeField] private Vector2 cursorHotspot;
        [SerializeField] private Texture2D defaultCursor;
        [SerializeField] private Texture2D handCursor;
        [SerializeField] private Texture2D handGrabCursor;

        private CursorState _state;
        private IInventoryDragDropHandler _dragDropHandler;
        private bool _cursorLocked;
        
		// Start is called before the first frame update
		void Start()
		{
	        // Without a CoreLifetimeScope instance the handler stays null, and the drag override
	        // below never applies.
	        if(CoreLifetimeScope.Instance != null)
			_dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
			SetCursorDefault();
		}

		public void SetCursorDefault()
		{
			SetCursor(CursorState.Default);
		}

		public void SetCursorHand()
		{
			SetCursor(CursorState.Hand);
		}

		public void SetCursorHandGrab()
		{
			SetCursor(CursorState.HandGrab);
		}

		public void SetCursor(CursorState state)
		{
			if(_cursorLocked)
				return;
			
			if (_dragDropHandler != null && _dragDropHandler.IsDragging)
			{
				state = CursorState.HandGrab;
			}
			// Textures are set only when the state changes, so repeated calls for the same state
			// do nothing.
			if (_state != state)
			{
				_state = state;
				switch (state)
				{
					case CursorState.Hand:
						Cursor.SetCursor(handCursor, cursorHotspot, CursorMode.ForceSoftware);
						break;
					case CursorState.HandGrab:
						Cursor.SetCursor(handGrabCursor, cursorHotspot, CursorMode.ForceSoftware);
						break;
					case CursorState.Default:
						// The default cursor uses a zero hotspot rather than cursorHotspot.
						Cursor.SetCursor(defaultCursor, Vector2.zero, CursorMode.ForceSoftware);
						break;
				}
			}
		}

		public void LockCursor()
		{
			// While locked, SetCursor returns early; unlocking does not reapply any cursor.
			_cursorLocked = true;
		}

		public void UnlockCursor()
		{
			_cursorLocked = false;
		}
    }
}
