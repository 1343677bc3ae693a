/*
 * Runs the armory room's table view. Standing in this trigger shows the viewArmoryV2 prompt and
 * locks hero actions. Pressing EnterGate hides the prompt and raises the ViewArmory game event,
 * which OnMMEvent turns into the view: the hero is placed at heroPos, the armory screen is shown,
 * and the view mode follows the follower transform as it moves from startCamPos to targetFollower.
 * ExitViewArmory, raised by the back button or the Back input, reverses these steps. The flags
 * _viewArmory and _setCameraView decide which events and inputs are accepted.
 */
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using UITextArmoryRoom = NORDEVEX.UI.UITextArmoryRoom;

public class ViewArmoryController : MonoBehaviour, MMEventListener<MMGameEvent>
{
    [Header("Setup Shop Position")]
    [SerializeField] private Transform shopItemPosition;
    [SerializeField] private GameObject chest;
    [SerializeField] private GameObject chestVFX;
    /// <summary>
    /// One copy of the chest's first material, assigned to every renderer under chest so they share
    /// it without altering the original asset.
    /// </summary>
    private Material _chestMaterialInstance;

    [Header("Setup Text UI")]
    [SerializeField] private UITextArmoryRoom viewArmory;
    [SerializeField] private UITextArmoryRoomV2 viewArmoryV2;
    [SerializeField] private MeshFilter meshFilter;
    private Vector3 _centerTable;
    [SerializeField] private Vector2 offsetCanvasPosition;
    [SerializeField] private Button btnBack;

    [Header("Setup Camera Move To Table")]
    [SerializeField] private bool useTransition;
    [SerializeField] private bool useTween;
    [SerializeField] private Transform follower;
    [SerializeField] private Transform targetFollower;
    [SerializeField] private Transform startCamPos;
    [SerializeField] private Transform heroPos;
    [SerializeField] private float durationFollower;
    [SerializeField] private Ease easeFollower;
    
    private ISoundPlayer _soundPlayer;
    private IGameStateProvider _gameStateProvider;
    private IHeroMovementProvider _heroMovementProvider;
    private IViewModeManager _viewModeManager;
    private ICharacterActor _characterActor;
    private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
    private IArmoryRoomTooltipManager _armoryRoomTooltipManager;
    private IPauseGame _pauseGame;
    private UIHUD hud;
    /// <summary>
    /// True from an accepted ViewArmory event until an accepted ExitViewArmory, or until a room
    /// gate event resets it.
    /// </summary>
    private bool _viewArmory;
    private bool _openArmoryUI;
    /// <summary>
    /// True from CameraStartView until ExitArmoryView. While it is set, Back is accepted and Pause
    /// is not.
    /// </summary>
    private bool _setCameraView;
    /// <summary>
    /// Camera pose recorded when the view starts; SetViewArmoryCamera tweens back to it when
    /// startView is false.
    /// </summary>
    private Vector3 _originCamPos;
    private Quaternion _originCamRot;
    /// <summary>
    /// The running camera tween, if any. Its own completion callback clears it, and it is killed
    /// before a new one starts.
    /// </summary>
    private Sequence _sequence;
    private ITransitionManager _transitionManager;

    private void OnEnable()
    {
        // Receives MMGameEvent only while enabled.
        this.MMEventStartListening();
    }

    private void OnDisable()
    {
        this.MMEventStopListening();
    }

    void Start()
    {
        _centerTable = meshFilter.sharedMesh.bounds.center;
        _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
        _viewModeManager = CoreLifetimeScope.SharedContainer.Resolve<IViewModeManager>();
        _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
        _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
        _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
        _transitionManager = CoreLifetimeScope.SharedContainer.Resolve<ITransitionManager>();
        _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
        _armoryRoomManagementScreen.ItemShopPosition = shopItemPosition;
        _armoryRoomManagementScreen.ChestVFX = chestVFX;
        hud = FindObjectOfType<UIHUD>();
        btnBack.gameObject.SetActive(false);
        // Clears the tooltip lock and the action lock before raising ExitViewArmory. The button is
        // visible only between an accepted enter event and an accepted exit event.
        btnBack.onClick.AddListener((() =>
        {
            _armoryRoomTooltipManager.LockTooltip = false;
            _armoryRoomTooltipManager.GetTooltip().Hide(false);
            _heroMovementProvider.IsActionLocked = false;
            MMGameEvent.Trigger("ExitViewArmory");
            _soundPlayer.PlayUISound(GameSoundID.UI_Arrow);
        }));
        CloneMaterialChest();
        _armoryRoomManagementScreen.Chest = chest;
    }

    void CloneMaterialChest()
    {
        var meshRendererChest = chest.GetComponentsInChildren<MeshRenderer>();
        // Takes the material from the first renderer, so chest must have at least one MeshRenderer
        // in its hierarchy. _LidRotation starts at 0.
        _chestMaterialInstance = Instantiate(meshRendererChest[0].sharedMaterial);
        _chestMaterialInstance.SetFloat("_LidRotation", 0);
        foreach (var meshRenderer in meshRendererChest)
        {
            meshRenderer.material = _chestMaterialInstance;
        }
    }

    /// <summary>
    /// The collider is not checked. OnMMEvent calls this with null to show the prompt again after
    /// leaving the view.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!viewArmoryV2.IsShowing)
        {
            _soundPlayer.PlayUISound(GameSoundID.UI_EnterArmoryGate);
            viewArmoryV2.Show(true, "UI_Armory_Room");
            _heroMovementProvider.IsActionLocked = true;
        }
    }

    void OnTriggerStay(Collider other)
    {
        // Outside the view, the prompt is shown again if something hid it while the hero stays in
        // the volume.
        if (!_viewArmory && !viewArmoryV2.IsShowing)
        {
            viewArmoryV2.Show(true, "UI_Armory_Room");
        }

        // During the view, the locks are set again every physics step. The hero is moved only on
        // the step that first finds movement unlocked.
        if (_viewArmory)
        {
            if (!_characterActor.IsMovementLocked)
            {
                _characterActor.IsMovementLocked = true;
                SetPositionHero();
            }

            if (!_heroMovementProvider.IsActionLocked)
            {
                _heroMovementProvider.IsActionLocked = true;
            }
            if (viewArmoryV2.IsShowing)
            {
                viewArmoryV2.HideAnimation();
            }
        }
    }

    /// <summary>
    /// Hides the prompt and unlocks actions once its animation ends. The ViewArmory branch calls
    /// this with null; OnTriggerStay then locks actions again while the view lasts and the hero
    /// stays in the volume.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (viewArmoryV2.IsShowing)
        {
            viewArmoryV2.HideAnimation(() =>
            {
                _heroMovementProvider.IsActionLocked = false;
            });
        }
    }

    void Update()
    {
        // EnterGate starts the view only while the prompt is showing. The ViewArmory event is
        // raised after the hide animation finishes.
        if (GameStateMachine.Instance.IsState(StateID.PlaySession))
        {
            if (UIGetInputRewired.Instance.GetButtonDown("EnterGate") && viewArmoryV2.IsShowing)
            {
                _soundPlayer.PlayUISound(GameSoundID.UI_BtnExitEnterArmoryGate);
                viewArmoryV2.HideAnimation(() =>
                {
                    MMGameEvent.Trigger("ViewArmory");
                });
            }
            else if (UIGetInputRewired.Instance.GetButtonDown("Pause Game") && !_pauseGame.UsingKeyBack && !_setCameraView)
            {
                // Pause is refused during the camera view or when _pauseGame.UsingKeyBack is set.
                // The return skips the Back check for this frame.
                GameStateMachine.Instance.ChangeState(GameStateMachine.Instance.statePause, () =>
                {
                    _pauseGame.PauseGame();
                });
                return;
            }
        }

        // Back ends the view in any game state, but only once the camera view is set and the
        // tooltip is not locked.
        if (UIGetInputRewired.Instance.GetButtonDown("Back") && _setCameraView && !_armoryRoomTooltipManager.LockTooltip)
        {
            _armoryRoomTooltipManager.GetTooltip().Hide(false);
            _heroMovementProvider.IsActionLocked = false;
            MMGameEvent.Trigger("ExitViewArmory");
        }
    }

    public void OnMMEvent(MMGameEvent gameEvent)
    {
        if (gameEvent.EventName == "ViewArmory")
        {
            // Together, the two checks let ViewArmory through only when both _viewArmory and
            // _setCameraView are false. Repeated events while entering or viewing are therefore
            // ignored.
            if (!_viewArmory && _setCameraView)
            {
                return;
            }

            if (_viewArmory)
            {
                return;
            }
            _viewArmory = true;
            btnBack.gameObject.SetActive(true);
            hud.ShowUIHUD(false);
            SetStartViewArmoryCamera();
            OnTriggerExit(null);
        }
        else if (gameEvent.EventName == "ExitViewArmory")
        {
            // ExitViewArmory passes only when both flags are true. Since _setCameraView is set in
            // CameraStartView, an exit raised before that, for example during a transition, is
            // dropped.
            if (_viewArmory && !_setCameraView)
            {
                return;
            }
            if (!_viewArmory)
            {
                return;
            }
            _viewArmory = false;
            btnBack.gameObject.SetActive(false);
            hud.ShowUIHUD(true);
            _armoryRoomTooltipManager.GetTooltip().Hide(false);
            _armoryRoomTooltipManager.LockTooltip = false;
            // Unpins the shop highlighter before the screen is hidden.
            _armoryRoomManagementScreen.ArmoryShopGrid.ArmoryShopHighlighter.UnPin();
            SetExitViewArmoryCamera();
            // Shows the prompt again and locks actions, as when the hero enters the volume.
            OnTriggerEnter(null);
        }
        else if (gameEvent.EventName == "EnterGateArmoryRoom")
        {
            // Entering or leaving the room resets both flags, so a view cut short there does not
            // block the next ViewArmory event.
            _viewArmory = false;
            _setCameraView = false;
        }
        else if (gameEvent.EventName == "ExitArmoryRoom")
        {
            _viewArmory = false;
            _setCameraView = false;
        }
    }

    /// <summary>
    /// If a tween is running, it is killed without completing, so its callback never fires. When
    /// startView is false, callbackFun is called at once and again when the new sequence ends.
    /// Without Camera.main, the new sequence holds only the callback.
    /// </summary>
    void SetViewArmoryCamera(bool startView, CallbackFun callbackFun)
    {
        if (_sequence != null)
        {
            if (!startView)
            {
                callbackFun();
            }
            _sequence.Kill(false);
            _sequence = null;
        }
        var sequence = DOTween.Sequence();
        _sequence = sequence;
        if (Camera.main != null)
        {
            var startPos = startView ? Camera.main.transform.position : follower.transform.position;
            var startRotation = startView ? Camera.main.transform.rotation : follower.transform.rotation;
            if (startView)
            {
                _originCamPos = startPos;
                _originCamRot = startRotation;
            }
            follower.position = startPos;
            follower.rotation = startRotation;
            var targetPos = startView ? targetFollower.transform.position : _originCamPos;
            var targetRot = startView ? targetFollower.transform.rotation : _originCamRot;
            // The tween drives a value from 0 to 1 over durationFollower; at 0.5 the follower sits
            // halfway between the start and target poses.
            sequence.Append(DOTween.To(() => 0f, value =>
            {
                follower.position = Vector3.Lerp(startPos, targetPos, value);
                follower.rotation = Quaternion.Lerp(startRotation, targetRot, value);
            }, 1f, durationFollower).SetEase(easeFollower));
        }
        sequence.AppendCallback(() =>
        {
            callbackFun();
            _sequence = null;
        });
    }

    void SetStartViewArmoryCamera()
    {
        // Both locks are set at once. The rest of the steps run either inside the optional black
        // transition's callback or straight away.
        _heroMovementProvider.IsActionLocked = true;
        _characterActor.IsMovementLocked = true;
        if (useTransition)
        {
            _transitionManager.TransitionIn(TransitionEffect.BlackImage, 0, () =>
            {
                // Runs once the screen is covered; TransitionOut then reveals the new view.
                SetPositionHero();
                OpenArmoryUI();
                _viewModeManager.SwitchToArmoryMode(follower.transform);
                CameraStartView();
                _transitionManager.TransitionOut(0);
            });
        }
        else
        {
            SetPositionHero();
            OpenArmoryUI();
            _viewModeManager.SwitchToArmoryMode(follower.transform);
            CameraStartView();
        }
    }

    void SetPositionHero()
    {
        // Only x and z come from heroPos; the hero keeps its current height.
        _characterActor.CharacterTransform.position = new Vector3(heroPos.position.x, _characterActor.CharacterTransform.position.y, heroPos.position.z);
        _characterActor.CharacterTransform.rotation = heroPos.rotation;
    }
    
    void CameraStartView()
    {
        // This is set before the Camera.main check, so the Back and Pause rules switch even when
        // there is no main camera.
        _setCameraView = true;
        if (Camera.main != null)
        {
            var startPos = startCamPos.position;
            var startRotation = startCamPos.rotation;
            _originCamPos = Camera.main.transform.position;
            _originCamRot = Camera.main.transform.rotation;
            follower.position = startPos;
            follower.rotation = startRotation;
            var targetPos = targetFollower.transform.position;
            var targetRot = targetFollower.transform.rotation;
            // With useTween, the follower eases from startCamPos to targetFollower; otherwise it
            // snaps straight to the target.
            if (useTween)
            {
                if (_sequence != null)
                {
                    _sequence.Kill(false);
                    _sequence = null;
                }

                var sequence = DOTween.Sequence();
                _sequence = sequence;
                sequence.Append(DOTween.To(() => 0f, value =>
                {
                    follower.position = Vector3.Lerp(startPos, targetPos, value);
                    follower.rotation = Quaternion.Lerp(startRotation, targetRot, value);
                }, 1f, durationFollower).SetEase(easeFollower));
                sequence.AppendCallback(() =>
                {
                    _sequence = null;
                });
            }
            else
            {
                follower.position = targetPos;
                follower.rotation = targetRot;
            }
        }
        
    }

    void SetExitViewArmoryCamera()
    {
        // Follows the start path: the steps run inside the black transition when it is enabled,
        // and ExitArmoryView then calls TransitionOut itself.
        if (useTransition)
        {
            _transitionManager.TransitionIn(TransitionEffect.BlackImage, 0, () =>
            {
                CloseArmoryUI();
                ExitArmoryView();
            });
        }
        else
        {
            CloseArmoryUI();
            ExitArmoryView();
        }
    }

    void ExitArmoryView()
    {
        _viewModeManager.SwitchToViewMode(ViewMode.Follow);
        // Clearing this flag lets Pause work again and stops Back from raising another
        // ExitViewArmory.
        _setCameraView = false;
        _characterActor.IsMovementLocked = false;
        if (useTransition)
        {
            _transitionManager.TransitionOut(0);
        }
    }

    void OpenArmoryUI()
    {
        _armoryRoomManagementScreen.ShowScreen();
        _openArmoryUI = true;
    }

    void CloseArmoryUI()
    {
        _armoryRoomManagementScreen.HideScreen();
        _openArmoryUI = false;
    }
}
