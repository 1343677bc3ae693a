using NORDEVEX;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Caches the cursor manager, the character manager and the starting mouse position once at
    /// Start.
    /// </summary>
    public class CursorDisplay : MonoBehaviour
    {
        private ICursorManager cursorManager;
        private Vector2 lastMousePosition;
        
        private CharacterManager characterManager;

        // Start is called before the first frame update
        void Start()
        {
            cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            characterManager = FindObjectOfType<CharacterManager>();
            lastMousePosition = Input.mousePosition;
        }

        // Update is called once per frame
        void Update()
        {
           
        }
    }
}
