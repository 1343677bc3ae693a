/*
 * Shows a statue either sealed or unlocked, and plays a one-time unlock sequence that breaks the
 * seal on screen. Start gives the seal, chain seal, statue and seal ground renderers their own
 * material copies, then applies the saved locked or unlocked state. UnlockStatueSequence blocks
 * input and UI raycasts, prepares the break objects and shader values, and saves the unlocked
 * flag. It then moves a virtual camera to the view manager's default pose and plays a camera
 * feedback. After timeStartSealVFX seconds, a coroutine starts a DOTween sequence that drives
 * shader frames, emission and dissolve values, while the feedback's completion hands input back.
 */
using System;
using System.Collections;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX
{
    public class StatueSealManager : MonoBehaviour
    {
        /// <summary>
        /// The statue shown once unlocked; its material's dissolve value is tweened from 1 to 0
        /// during the break.
        /// </summary>
        [SerializeField] private GameObject statueObject;
        /// <summary>
        /// The sealed version shown while locked; it is hidden when the camera feedback starts
        /// playing.
        /// </summary>
        [SerializeField] private GameObject statueSealObject;
        /// <summary>
        /// Active only during the unlock sequence; its transform is shaken, and the break VFX runs
        /// only if it is assigned.
        /// </summary>
        [SerializeField] private GameObject statueSealBreakObject;
        [SerializeField] private GameObject statueChainSealBreakObject;
        [SerializeField] private GameObject sealGround;
        /// <summary>
        /// Candles are hidden while locked, and their particles are restarted at the end of the
        /// break sequence.
        /// </summary>
        [SerializeField] private GameObject candleLight;

        private IGameStateProvider _stateProvider;
        private IViewModeManager _viewModeManager;
        private ISoundPlayer _soundPlayer;

        /// <summary>
        /// Played during the unlock; its OnComplete listener hands input back and turns the virtual
        /// camera off.
        /// </summary>
        [SerializeField] private MMF_Player cameraMoveFeedBack;
        [SerializeField] private Cinemachine.CinemachineVirtualCamera virtualCamera;
        /// <summary>
        /// Given the same pose as the virtual camera before the feedback plays.
        /// </summary>
        [SerializeField] private Transform startPosition;

        [Header("Statue Break Setup")]
        [SerializeField] private AudioBundle sFXSealCrack;
        [SerializeField] private AudioBundle sFXSealBreak;
        [SerializeField] private GameObject statueParticle;
        [SerializeField] private GraphicRaycaster graphicRaycaster;
        [SerializeField] private MeshRenderer sealBreakMesh;
        [SerializeField] private MeshRenderer chainSealBreakMesh;
        /// <summary>
        /// Seconds between starting the camera feedback and starting the seal break tween.
        /// </summary>
        [SerializeField] private float timeStartSealVFX;
        [SerializeField] private StatueBreakShakeRotation statueBreakShakeRotation;
        /// <summary>
        /// Last flipbook frame of the crack phase; the break phase starts one frame later, at
        /// sealCrackedFrame + 1.
        /// </summary>
        [SerializeField] private float sealCrackedFrame;
        [SerializeField] private float sealCrackedDuration;
        [SerializeField] private float durationStopBetweenCrackAndBreak;
        [SerializeField] private float sealBreakMaxFrame;
        [SerializeField] private float sealBreakDuration;
        /// <summary>
        /// Frames past the break phase's first frame at which the statue particles start; with
        /// sealCrackedFrame 8 and this at 3, they start once the frame reaches 12.
        /// </summary>
        [SerializeField] private float frameStartParticleVFX;
        /// <summary>
        /// Seal emission is set to this value when the crack starts, then faded back to 0 during
        /// the break.
        /// </summary>
        [SerializeField] private float targetSealEmission;
        [SerializeField] private float sealDisableEmissionDuration;
        [SerializeField] private float chainSealBreakMaxFrame;
        [SerializeField] private float chainSealCrackFrame;
        [SerializeField] private float chainSealCrackDuration;
        [SerializeField] private float chainSealBreakDuration;
        [SerializeField] private float statueDissolveDuration;

        /// <summary>
        /// These stay null when their renderer or object is not assigned, and each tween and setter
        /// checks them before use.
        /// </summary>
        private Material _sealMaterialInstance;
        private Material _chainSealMaterialInstance;
        private Material _statueMaterialInstance;
        private Material _sealGroundMaterialInstance;
        
        /// <summary>
        /// Shader property IDs are resolved once and shared by all instances.
        /// </summary>
        public static int DisplayFrame = Shader.PropertyToID("_displayFrame");
        public static int StatueDissolveIntensity = Shader.PropertyToID("_DissolveIntensity");
        public static int StatueEmissionIntensity = Shader.PropertyToID("_EmissionIntensity");

        /// <summary>
        /// Set while the sequence runs, so that a second call to UnlockStatueSequence returns at
        /// once.
        /// </summary>
        private bool _isPlayingSealBreak;

        /// <summary>
        /// The services resolved here are needed by UnlockStatueSequence, which uses
        /// _viewModeManager and _soundPlayer.
        /// </summary>
        void Start()
        {
            _stateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _viewModeManager = CoreLifetimeScope.SharedContainer.Resolve<IViewModeManager>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            
            _sealMaterialInstance = null;
            _chainSealMaterialInstance = null;
            _statueMaterialInstance = null;
            _sealGroundMaterialInstance = null;
            
            if (sealBreakMesh)
            {
                // The first shared material is cloned and every slot is pointed at that one clone,
                // so a single SetFloat drives all submeshes and the shared asset is left
                // untouched. The renderer needs at least one material.
                _sealMaterialInstance = Instantiate(sealBreakMesh.sharedMaterials[0]);
                var materials = sealBreakMesh.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = _sealMaterialInstance;
                }
                // The edited array has to be assigned back, because changing the local array alone
                // does not change the renderer.
                sealBreakMesh.materials = materials;
                
            }

            if (chainSealBreakMesh)
            {
                _chainSealMaterialInstance = Instantiate(chainSealBreakMesh.sharedMaterials[0]);
                var materials = chainSealBreakMesh.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = _chainSealMaterialInstance;
                }
                chainSealBreakMesh.materials = materials;
            }

            if (statueObject)
            {
                MeshRenderer statueMeshRenderer = statueObject.GetComponent<MeshRenderer>();
                if (statueMeshRenderer)
                {
                    // The statue renderer uses a single material, so only its main material is
                    // cloned.
                    _statueMaterialInstance = Instantiate(statueMeshRenderer.sharedMaterial);
                    statueMeshRenderer.material = _statueMaterialInstance;
                }
            }

            if (sealGround)
            {
                MeshRenderer sealGroundMeshRenderer = sealGround.GetComponent<MeshRenderer>();
                if (sealGroundMeshRenderer)
                {
                    _sealGroundMaterialInstance = Instantiate(sealGroundMeshRenderer.sharedMaterial);
                    sealGroundMeshRenderer.material = _sealGroundMaterialInstance;
                }
            }
            
            // Restores the saved state on load, so an unlocked statue appears without replaying
            // the sequence.
            if (DataManager.Instance.HadPlayedUnlockStatue())
            {
                UnlockStatueSeal();
            }
            else
            {
                LockStatueSeal();
            }
        }

        /// <summary>
        /// Clears the saved flag and replays the sequence, which sets the flag back to true.
        /// </summary>
        private void Test()
        {
            DataManager.Instance.SaveKeyUnlockedStatue(false);
            UnlockStatueSequence();
        }

        /// <summary>
        /// Entry point for the animated unlock. Control returns either right away in the final
        /// unlocked state when there is no virtual camera, or through the camera feedback's
        /// completion listener.
        /// </summary>
        public void UnlockStatueSequence()
        {
            if (_isPlayingSealBreak) return;
            
            _isPlayingSealBreak = true;
            // Both gameplay input and UI clicks stay off until the feedback completes, or until
            // the no-camera branch below restores them.
            UIGetInputRewired.Instance.StopInput = true;
            if (graphicRaycaster)
            {
                graphicRaycaster.enabled = false;
                graphicRaycaster.gameObject.SetActive(false);
            }

            //setup before play camera feedback
            if (statueSealBreakObject != null)
            {
                statueSealBreakObject.SetActive(true);
            }
            if (statueObject != null)
            {
                statueObject.SetActive(true);
            }
            if (statueChainSealBreakObject != null)
            {
                statueChainSealBreakObject.SetActive(true);
            }
            if (sealGround != null)
            {
                sealGround.SetActive(true);
                if (_sealGroundMaterialInstance)
                {
                    // Ground dissolve starts at 0 and is tweened to 1 alongside the statue
                    // dissolve.
                    _sealGroundMaterialInstance.SetFloat(StatueDissolveIntensity, 0f);
                }
            }
            if (_sealMaterialInstance)
            {
                // Frame 1 with no emission is the seal's starting look; the crack tween later
                // lerps from frame 1.
                _sealMaterialInstance.SetFloat(DisplayFrame, 1);
                _sealMaterialInstance.SetFloat(StatueEmissionIntensity, 0);
            }
            if (_chainSealMaterialInstance)
            {
                _chainSealMaterialInstance.SetFloat(DisplayFrame, 1);
            }
            if (_statueMaterialInstance)
            {
                // Dissolve starts at 1, and the break phase lowers it to 0, the same value
                // UnlockStatueSeal sets.
                _statueMaterialInstance.SetFloat(StatueDissolveIntensity, 1);
            }

            if (candleLight)
            {
                // Candles become visible, but their particles are cleared so that they only start
                // in the sequence's final callback.
                candleLight.SetActive(true);
                ParticleSystem[] particleSystems = candleLight.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems.Length > 0)
                {
                    foreach (var particleSystem in particleSystems)
                    {
                        particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    }
                }
            }
            // Statue particles are cleared so they start only when the break frame passes its
            // threshold.
            StopParticle();
            
            // The flag is saved before anything plays, so a reload during the sequence loads the
            // unlocked state.
            DataManager.Instance.SaveKeyUnlockedStatue(true);
            if (virtualCamera != null)
            {
                // The virtual camera starts exactly at the view manager's default camera pose.
                virtualCamera.transform.position = _viewModeManager.CameraDefault.position;
                virtualCamera.transform.rotation = _viewModeManager.CameraDefault.rotation;
                virtualCamera.enabled = true;
                if (startPosition != null)
                {
                    startPosition.position = _viewModeManager.CameraDefault.position;
                    startPosition.rotation = _viewModeManager.CameraDefault.rotation;
                }
            }
            else
            {
                // Without a virtual camera the sequence is skipped and the final unlocked state is
                // applied at once. Input, the raycaster and the playing flag are restored here.
                UnlockStatueSeal();
                _isPlayingSealBreak = false;
                UIGetInputRewired.Instance.StopInput = false;
                if (graphicRaycaster)
                {
                    graphicRaycaster.enabled = true;
                    graphicRaycaster.gameObject.SetActive(true);
                }
                return;
            }
            
            // Hides the sealed statue when the feedback starts; the break objects activated above
            // are already in its place.
            cameraMoveFeedBack.Events.OnPlay.AddListener(() =>
            {
                if (statueSealObject != null)
                {
                    statueSealObject.SetActive(false);
                }
            });

            // Input returns when the camera feedback finishes, not when the seal tween finishes,
            // so the tween can still be running afterwards.
            cameraMoveFeedBack.Events.OnComplete.AddListener(() =>
            {
                virtualCamera.enabled = false;
                _isPlayingSealBreak = false;
                UIGetInputRewired.Instance.StopInput = false;
                if (graphicRaycaster)
                {
                    graphicRaycaster.enabled = true;
                    graphicRaycaster.gameObject.SetActive(true);
                }
            });
            // Initialization is called before PlayFeedbacks.
            cameraMoveFeedBack.Initialization();
            cameraMoveFeedBack.PlayFeedbacks();
            StartCoroutine(StatueSealVFXRoutine());
        }

        /// <summary>
        /// Waits timeStartSealVFX seconds, then runs the break only when the break object exists,
        /// because the sequence shakes that object's transform.
        /// </summary>
        private IEnumerator StatueSealVFXRoutine()
        {
            yield return new WaitForSeconds(timeStartSealVFX);
            if (statueSealBreakObject != null)
            {
                StartVFXSealBreak();
            }
        }

        /// <summary>
        /// Plays every child particle system of statueParticle; the break tween calls it once.
        /// </summary>
        private void StartParticle()
        {
            if (statueParticle != null)
            {
                ParticleSystem[] lightParticle = statueParticle.GetComponentsInChildren<ParticleSystem>();
                if (lightParticle.Length > 0)
                {
                    foreach (var particleSystem in lightParticle)
                    {
                        particleSystem.Play();
                    }
                }
            }
        }
        
        /// <summary>
        /// Stops and clears every child particle system of statueParticle, so nothing stays visible
        /// from an earlier run.
        /// </summary>
        private void StopParticle()
        {
            if (statueParticle != null)
            {
                var psList = statueParticle.GetComponentsInChildren<ParticleSystem>();
                if (psList.Length > 0)
                {
                    foreach (var particle in psList)
                    {
                        particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one DOTween sequence in phases: a crack phase (shake, seal and chain crack frames
        /// run together), a pause, a break phase (statue dissolve, emission fade, ground dissolve,
        /// break frames run together), and a final candle callback. Nothing runs without the seal
        /// material instance.
        /// </summary>
        private void StartVFXSealBreak()
        {
            // Captured by the break tween's setter so that StartParticle fires only once, even
            // though the setter runs every frame.
            bool startVFX = false;
            if (_sealMaterialInstance != null)
            {
                if (sFXSealCrack != null && sFXSealCrack.audioClips.Count > 0)
                {
                    _soundPlayer.PlayThrottledSFXSound(sFXSealCrack);
                }
                if (_sealMaterialInstance)
                {
                    _sealMaterialInstance.SetFloat(DisplayFrame, 1);
                    // Emission jumps straight to its target value, then the break phase fades it
                    // back down.
                    _sealMaterialInstance.SetFloat(StatueEmissionIntensity, targetSealEmission);
                }

                var sequence = DOTween.Sequence();
                var shakeSetup = statueBreakShakeRotation;
                // The shake is appended first; each Join that follows starts at the same time, and
                // the phase lasts as long as its longest tween.
                sequence.Append(statueSealBreakObject.transform.DOShakeRotation(
                    shakeSetup.duration, 
                    shakeSetup.strength, 
                    shakeSetup.vibrato, 
                    shakeSetup.randomness, 
                    shakeSetup.fadeOut, 
                    shakeSetup.shakeRandomnessMode));
                // Tweens 0→1 over sealCrackedDuration and maps it to frames 1..sealCrackedFrame;
                // with sealCrackedFrame 8, a value of 0.5 gives frame 4.5.
                sequence.Join(DOTween.To(() => 0f, (value) =>
                    {
                        if (_sealMaterialInstance != null)
                        {
                            float preDisplayFrame = Mathf.Lerp(1, sealCrackedFrame, value);
                            _sealMaterialInstance.SetFloat(DisplayFrame, preDisplayFrame);
                        }
                
                    }, 1f,
                    sealCrackedDuration));
                // The chain seal is optional; its crack runs alongside the seal crack when
                // present.
                if (_chainSealMaterialInstance != null)
                {
                    sequence.Join(DOTween.To(() => 0f, (value) =>
                        {
                            if (_chainSealMaterialInstance != null)
                            {
                                float preDisplayFrame = Mathf.Lerp(1, chainSealCrackFrame, value);
                                _chainSealMaterialInstance.SetFloat(DisplayFrame, preDisplayFrame);
                            }
                
                        }, 1f,
                        chainSealCrackDuration));
                }
                
                
                // Its setter ignores the value, so this tween only adds a pause of
                // durationStopBetweenCrackAndBreak between the crack and the break.
                sequence.Append(DOTween.To(() => 0, (value) =>
                    {
                        // do nothing
                        value = 1;
                    }, 1,
                    durationStopBetweenCrackAndBreak));

                // Appended, so the break phase starts after the pause. The statue dissolve goes
                // from 1 to 0, and OnStart plays the break sound at the start of this phase.
                sequence.Append(DOTween.To(() => 1f, (value) =>
                    {
                        if (_statueMaterialInstance)
                        {
                            _statueMaterialInstance.SetFloat(StatueDissolveIntensity, value);   
                        }
                    
                    }, 0,
                    statueDissolveDuration).OnStart(() =>
                {
                    if (sFXSealBreak != null && sFXSealBreak.audioClips.Count > 0)
                    {
                        _soundPlayer.PlayThrottledSFXSound(sFXSealBreak);
                    }
                }));
                
                // With value running 0→1, emission goes from targetSealEmission to 0 over
                // sealDisableEmissionDuration.
                sequence.Join(DOTween.To(() => 0f, (value) =>
                    {
                        if (_sealMaterialInstance != null)
                        {
                            float preEmission = Mathf.Lerp(targetSealEmission, 0, value);
                            _sealMaterialInstance.SetFloat(StatueEmissionIntensity, preEmission);
                        }
                
                    }, 1f,
                    sealDisableEmissionDuration));
                
                // Ground dissolve rises 0→1 over the same statueDissolveDuration as the statue
                // dissolve.
                sequence.Join(DOTween.To(() => 0f, (value) =>
                    {
                        if (_sealGroundMaterialInstance != null && sealGround != null)
                        {
                            _sealGroundMaterialInstance.SetFloat(StatueDissolveIntensity, value);
                        }
                
                    }, 1f,
                    statueDissolveDuration));
                
                // Break frames run from sealCrackedFrame + 1 to sealBreakMaxFrame; with 8 and 20,
                // a value of 0.5 gives frame 14.5. Particles start when the frame first passes the
                // frameStartParticleVFX offset.
                sequence.Join(DOTween.To(() => 0f, (value) =>
                    {
                        if (_sealMaterialInstance != null)
                        {
                            float preDisplayFrame = Mathf.Lerp(sealCrackedFrame + 1, sealBreakMaxFrame, value);
                            _sealMaterialInstance.SetFloat(DisplayFrame, preDisplayFrame);

                            if (startVFX == false && preDisplayFrame >= sealCrackedFrame + 1 + frameStartParticleVFX)
                            {
                                startVFX = true;
                                StartParticle();
                            }

                        }
                
                    }, 1f,
                    sealBreakDuration));
                
                // The chain break continues from the frame after the chain crack, up to
                // chainSealBreakMaxFrame.
                if (_chainSealMaterialInstance != null)
                {
                    sequence.Join(DOTween.To(() => 0f, (value) =>
                        {
                            if (_chainSealMaterialInstance != null)
                            {
                                float preDisplayFrame = Mathf.Lerp(chainSealCrackFrame + 1, chainSealBreakMaxFrame, value);
                                _chainSealMaterialInstance.SetFloat(DisplayFrame, preDisplayFrame);
                            }
                
                        }, 1f,
                        chainSealBreakDuration));
                }
                
                // Runs after the longest tween of the break phase, restarting the candle particles
                // stopped in UnlockStatueSequence.
                sequence.AppendCallback(() =>
                {
                    if (candleLight)
                    {
                        candleLight.SetActive(true);
                        ParticleSystem[] particleSystems = candleLight.GetComponentsInChildren<ParticleSystem>();
                        if (particleSystems.Length > 0)
                        {
                            foreach (var particleSystem in particleSystems)
                            {
                                particleSystem.Play();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Applies the final unlocked look at once. It is used on load when the flag is saved and
        /// when there is no virtual camera. statueObject and statueSealObject must be assigned.
        /// </summary>
        private void UnlockStatueSeal()
        {
            statueObject.SetActive(true);
            statueSealObject.SetActive(false);
            if (candleLight)
            {
                candleLight.SetActive(true);
                ParticleSystem[] particleSystems = candleLight.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems.Length > 0)
                {
                    foreach (var particleSystem in particleSystems)
                    {
                        particleSystem.Play();
                    }
                }
            }

            if (statueSealBreakObject)
            {
                statueSealBreakObject.SetActive(false);
            }

            if (statueChainSealBreakObject)
            {
                statueChainSealBreakObject.SetActive(false);
            }

            if (sealGround)
            {
                sealGround.SetActive(false);
            }

            if (_statueMaterialInstance)
            {
                // Dissolve 0 matches the value the break phase ends on.
                _statueMaterialInstance.SetFloat(StatueDissolveIntensity, 0);
            }
        }

        /// <summary>
        /// Applies the sealed look. It requires statueObject, statueSealObject and the statue
        /// material instance, which exists only when the statue has a MeshRenderer.
        /// </summary>
        private void LockStatueSeal()
        {
            statueObject.SetActive(false);
            statueSealObject.SetActive(true);
            if (candleLight)
            {
                candleLight.SetActive(false);
            }
            if (statueSealBreakObject)
            {
                statueSealBreakObject.SetActive(false);
            }
            if (statueChainSealBreakObject)
            {
                statueChainSealBreakObject.SetActive(false);
            }
            if (sealGround)
            {
                sealGround.SetActive(false);
            }
            // Dissolve 1 matches the starting value used by the unlock sequence.
            _statueMaterialInstance.SetFloat(StatueDissolveIntensity, 1);
        }
    
        /// <summary>
        /// Shake settings edited in the Inspector and passed field by field to DOShakeRotation.
        /// </summary>
        [Serializable]
        public struct StatueBreakShakeRotation
        {
            public float duration;
            public float strength;
            public int vibrato;
            public float randomness;
            public bool fadeOut;
            public ShakeRandomnessMode shakeRandomnessMode;
        }

        private void Update()
        {
        }
    }
}
