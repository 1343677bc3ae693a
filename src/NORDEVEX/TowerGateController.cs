/*
 * Handles a gate trigger through which the hero enters the game. When a collider enters, it either
 * shows an entrance floor panel and locks hero actions, or, if the game config turns that panel
 * off, raises the "EnterGate" event at once and switches the HUD. While the panel shows, Update
 * waits for the confirm button, then hides the panel and raises the event. Leaving the trigger
 * hides the panel and unlocks actions.
 */
using System.Collections.Generic;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using DuloGames.UI;
using MoreMountains.Tools;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class TowerGateController : MonoBehaviour
    {
        [SerializeField] private UiEntranceFloor entranceFloor;
        [SerializeField] private MeshFilter meshFilter;
        /// <summary>
        /// Center of the gate mesh bounds in the mesh's local space, read once in Start.
        /// </summary>
        Vector3 centerGate;
        ISoundPlayer _soundPlayer;
        IGameStateProvider _gameStateProvider;
        private IHeroMovementProvider _heroMovementProvider;
        UIHUD _uiHud;

        void Start()
        {
            // meshFilter and its mesh must be assigned, or Start fails here.
            centerGate = meshFilter.sharedMesh.bounds.center;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
            // The HUD may be absent, so every use checks it first.
            _uiHud = FindObjectOfType<UIHUD>();
        }

        /// <summary>
        /// Reacts to any collider entering, with no check on which object it is.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (_gameStateProvider.GameConfig.useUIEntranceFloorToEnterGame)
            {
                // The IsShowing check keeps a second entry from replaying the sound and animation.
                if (!entranceFloor.IsShowing)
                {
                    _soundPlayer.PlayUISound(GameSoundID.ENTRANCE_FLOOR_SHOWED);
                    entranceFloor.ShowAnimation();
                    _heroMovementProvider.IsActionLocked = true;
                }
            }
            else
            {
                MMGameEvent.Trigger("EnterGate");
                if (_uiHud)
                {
                    _uiHud.ShowMetaCurrency(true);
                    _uiHud.ShowUIHUDDifficulty(false);
                }
            }
        }

        /// <summary>
        /// Actions are unlocked only in the hide animation's callback, after the panel is gone.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (entranceFloor.IsShowing)
            {
                entranceFloor.HideAnimation(() =>
                {
                    _heroMovementProvider.IsActionLocked = false;
                });
            }
        }

        private void Update()
        {
            // To confirm, the panel must be showing, the state machine must be in Game, and the
            // EnterGate button must be pressed this frame.
            if (entranceFloor.IsShowing && GameStateMachine.Instance.IsState(StateID.Game) &&
                UIGetInputRewired.Instance.GetButtonDown("EnterGate"))
            {
                _soundPlayer.PlayUISound(GameSoundID.ENTRANCE_FLOOR_ENTERED);
                // The event fires only after the hide animation finishes, while the HUD switches
                // at once.
                entranceFloor.HideAnimation(() =>
                {
                    _heroMovementProvider.IsActionLocked = false;
                    MMGameEvent.Trigger("EnterGate");
                });
                if (_uiHud)
                {
                    _uiHud.ShowUIHUDDifficulty(false);
                    _uiHud.ShowMetaCurrency(true);
                }
            }
        }

        /// <summary>
        /// Spawns small spheres under this object at bound points in local space and logs where the
        /// bounds center falls in the viewport. The "max" and "min" points keep x and z at 0 and
        /// take only the top and bottom y.
        /// </summary>
        void DebugMesh()
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter)
            {
                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                Bounds bound = meshFilter.sharedMesh.bounds;
                Vector3 hihihi = Vector3.zero;
                Vector3 locho = Vector3.zero;
                
                hihihi.y = bound.center.y + bound.extents.y;
                locho.y = bound.center.y - bound.extents.y;

                Vector3 transformMax = transform.TransformPoint(hihihi);
                Vector3 transformMin = transform.TransformPoint(locho);
                float topY = transformMax.y;
                float bottomY = transformMin.y;
                Dictionary<string, Vector3> debugTargets = new Dictionary<string, Vector3>();
                debugTargets.Add("center", bound.center);
                debugTargets.Add("extents", bound.extents);
                debugTargets.Add("max", hihihi);
                debugTargets.Add("min", locho);
                debugTargets.Add("transformPointMax", transformMax);
                debugTargets.Add("transformPointMin", transformMin);
                debugTargets.Add("size", bound.size);
                foreach (var debugTarget in debugTargets)
                {
                    GameObject debugObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    debugObject.transform.SetParent(transform);
                    debugObject.transform.localPosition = debugTarget.Value;
                    debugObject.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                    debugObject.name = debugTarget.Key;
                    debugObject.SetLayer(gameObject.layer);
                }

                // The center is moved from local space to world, then to screen pixels, then to
                // 0..1 viewport coordinates.
                Vector2 screenCenterPosition = Camera.main.WorldToScreenPoint(transform.TransformPoint(bound.center));
                Vector2 viewportCenterPosition = Camera.main.ScreenToViewportPoint(screenCenterPosition);
                Debug.LogError("viewport: " + viewportCenterPosition);
            }
        }
    }
}
