/*
 * Builds and tears down the start area and its armory room. LoadArea instantiates the map prefab
 * and a hidden armory room prefab, sets the level layout rectangle and refreshes the statue. While
 * enabled, the component reacts to named MMGameEvents: EnterGate starts a run and destroys both
 * rooms, ExitArea destroys them, and the armory events swap which room is active and which layout
 * applies. Gate and armory changes run inside a transition: TransitionIn, then in its completion
 * callback a coroutine waits one frame, makes the swap and calls TransitionOut. The two entry
 * flags make repeated events do nothing until the state changes.
 */
using System.Collections;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using MoreMountains.Tools;
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class StartAreaManager : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [Header("Configuration")]
        [SerializeField] private GameObject mapPrefab;
        /// <summary>
        /// Layout used whenever the main area is shown; armoryRoomLevelLayout replaces it inside
        /// the armory.
        /// </summary>
        [SerializeField] private Vector4 levelLayout = new float4(-66f, -2f, 132f, 36f);
        /// <summary>
        /// Position given to the armory room when it is created; the map keeps its prefab position.
        /// </summary>
        [SerializeField] private Vector3 offsetPosition = new Vector3(12, 0, 43.75f);

        [Header("Armory Setup")]
        [SerializeField]
        GameObject armoryRoomPrefab;
        [SerializeField]
        Vector4 armoryRoomLevelLayout = new Vector4(-3.75f, 34.5f, 31.5f, 19.5f);
        private Transform _areaTransform;

        private ILevelLayoutProvider _levelLayoutProvider;
        private IGameStateProvider _gameStateProvider;
        private ITransitionManager _transitionManager;
        /// <summary>
        /// Set on the first EnterGate and cleared only by LoadArea, so later EnterGate events are
        /// ignored until the area is loaded again.
        /// </summary>
        private bool _entered;


        Transform _armoryRoomTransform;
        /// <summary>
        /// True while the armory room is entered or being entered; it keeps repeated enter or exit
        /// events from starting a second transition.
        /// </summary>
        bool _enteredArmoryRoom;

        UIHUD _hud;

        // ReSharper disable Unity.PerformanceAnalysis
        private void Awake()
        {
            // Services come from the shared container, which must already be built when this Awake
            // runs.
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _transitionManager = CoreLifetimeScope.SharedContainer.Resolve<ITransitionManager>();
            // May be null; EnterArmoryRoom checks it before use.
            _hud = GameObject.FindObjectOfType<UIHUD>();
        }

        public void LoadArea()
        {
            // An existing map is reused, so calling LoadArea again does not create a second copy.
            if (_areaTransform == null)
            {
                _areaTransform = Instantiate(mapPrefab).transform;
            }

            // Whether new or reused, the armory room starts hidden.
            if (_armoryRoomTransform == null)
            {
                _armoryRoomTransform = Instantiate(armoryRoomPrefab).transform;
                _armoryRoomTransform.position = offsetPosition;
                _armoryRoomTransform.gameObject.SetActive(false);
            }
            else
            {
                _armoryRoomTransform.gameObject.SetActive(false);
            }

            SetLevelLayoutRect(levelLayout);
            // Resetting both flags lets the gate and armory events work again after a reload.
            _entered = false;
            _enteredArmoryRoom = false;

            MMGameEvent.Trigger("EnterStartZone");
            MMGameEvent.Trigger("CameraBackGroundDefault");
            Debug.Log("Area Loaded.");

            // Runs after the map exists, so the statue lookup can find it.
            UnlockStatue();
        }

        private void SetLevelLayoutRect(Vector4 layout)
        {
            _levelLayoutProvider.SetLevelLayoutRect(layout);
        }

        private void OnEnable()
        {
            // Events are received only while the component is enabled.
            this.MMEventStartListening();
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            if (gameEvent.EventName == "EnterGate")
            {
                Debug.Log("EnterGate");
                if (_entered == false)
                {
                    _entered = true;

                    // _entered is set before the transition starts, so EnterGate events that
                    // arrive while it plays are dropped.
                    _transitionManager.TransitionIn(
                        TransitionEffect.CircleRipple,
                        onComplete: () =>
                    {
                        StartCoroutine(EnterGame());
                    }
                    );
                }
            }
            else if (gameEvent.EventName == "ExitArea")
            {
                // A null map means nothing is loaded, so the event is ignored.
                if (_areaTransform != null)
                {
                    Debug.Log("ExitArea");
                    GameObject.Destroy(_areaTransform.gameObject);
                    GameObject.Destroy(_armoryRoomTransform.gameObject);
                    _areaTransform = null;
                    _armoryRoomTransform = null;

                }
            }
            else if (gameEvent.EventName == "EnterGateArmoryRoom")
            {
                if (_enteredArmoryRoom == false)
                {
                    // Saves the first visit only once.
                    if (DataManager.Instance.HadEnterArmoryRoom() == false)
                    {
                        DataManager.Instance.SaveKeyHadEnterArmoryRoom(true);
                    }

                    MMGameEvent.Trigger("CameraBackGroundArmory");
                    _enteredArmoryRoom = true;

                    // Enter armory room
                    _transitionManager.TransitionIn(
                        TransitionEffect.Fade,
                        onComplete: () =>
                        {
                            StartCoroutine(EnterArmoryRoom());
                        }
                    );
                }
            }
            else if (gameEvent.EventName == "ExitArmoryRoom")
            {
                if (_enteredArmoryRoom)
                {
                    _enteredArmoryRoom = false;

                    _transitionManager.TransitionIn(
                        TransitionEffect.Fade,
                        onComplete: () =>
                        {
                            StartCoroutine(ExitArmoryRoom());
                        }
                    );
                }
            }
        }

        IEnumerator EnterGame()
        {
            // Waits one frame after the transition completes before changing scene objects.
            yield return null;
            // The run starts before the rooms are destroyed; the fields are cleared so the next
            // LoadArea creates fresh copies.
            _gameStateProvider.StartRun();
            GameObject.Destroy(_areaTransform.gameObject);
            GameObject.Destroy(_armoryRoomTransform.gameObject);
            _areaTransform = null;
            _armoryRoomTransform = null;
            _transitionManager.TransitionOut();
        }

        IEnumerator EnterArmoryRoom()
        {
            yield return null;
            _areaTransform.gameObject.SetActive(false);
            _armoryRoomTransform.gameObject.SetActive(true);
            if (_hud)
            {
                _hud.ShowUIHUDDifficulty(true);
            }
            // Switches the layout so the armory bounds apply while inside.
            SetLevelLayoutRect(armoryRoomLevelLayout);
            _transitionManager.TransitionOut();
        }

        IEnumerator ExitArmoryRoom()
        {
            yield return null;

            _areaTransform.gameObject.SetActive(true);
            _armoryRoomTransform.gameObject.SetActive(false);
            // Restores the main area's layout and the default camera background that LoadArea set.
            SetLevelLayoutRect(levelLayout);
            MMGameEvent.Trigger("CameraBackGroundDefault");
            _transitionManager.TransitionOut();
        }

        public void UnlockStatue()
        {
            // Does nothing before LoadArea or after the area has been destroyed.
            if (_areaTransform == null)
            {
                return;
            }

            // Passing true includes inactive children, which is needed because an earlier call
            // normally leaves one of the two objects inactive.
            var statueController = _areaTransform.GetComponentInChildren<StatueController>(true);
            var statueSealController = _areaTransform.GetComponentInChildren<StatueSealController>(true);

            if (statueController)
            {
                // Statue and seal are shown one at a time: an unlocked statue shows the statue,
                // otherwise the seal is shown.
                statueController.gameObject.SetActive(CollectorManager.Instance.IsUnlockStatue);
            }
            if (statueSealController)
            {
                statueSealController.gameObject.SetActive(!CollectorManager.Instance.IsUnlockStatue);
            }
        }
    }
}
