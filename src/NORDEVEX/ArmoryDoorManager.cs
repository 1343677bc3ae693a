/*
 * Runs an armory cut scene. PlayArmoryCutSceneSequence puts a Cinemachine virtual camera at the
 * default camera pose, blocks player input and UI raycasts, and plays an MMF_Player camera-move
 * feedback. When that feedback starts, its OnPlay listener resets the right door, the volumetric
 * beam and the door VFX to a closed, dark state. A coroutine then waits timeStartVFX seconds and
 * builds a DOTween sequence that swings the right door open, fades the lights up, and finally
 * snaps both doors to their stored poses. The feedback's OnComplete listener gives input and UI
 * back.
 */
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX
{
    public class ArmoryDoorManager : MonoBehaviour
    {
        [SerializeField] private Transform doorLeft;
        [SerializeField] private Transform doorRight;
        [SerializeField] private List<GameObject> vFXDoor;
        /// <summary>
        /// Each door pose matrix packs a local pose into its columns: c0 is position, c1 is Euler
        /// rotation in degrees, and c2 is scale. The right door's c1 is also the angle its swing
        /// tween ends at.
        /// </summary>
        [SerializeField] private float3x3 doorLeftDefaultTransform;
        [SerializeField] private float3x3 doorRightDefaultTransform;
        [SerializeField] private VLB.VolumetricLightBeamSD lightVFXDoor;
        [SerializeField] private GraphicRaycaster graphicRaycaster;
        [SerializeField] private MMF_Player cameraMoveFeedBack;
        [SerializeField] private Cinemachine.CinemachineVirtualCamera virtualCamera;
        [SerializeField] private Transform startPosition;

        [Header("Setup Cut Scene VFX")]
        [SerializeField] private float timeStartVFX;
        /// <summary>
        /// This is the length of every tween in the VFX sequence. The door swing and the light
        /// fades run in parallel over this time, and the final pose snap comes this long after they
        /// start.
        /// </summary>
        [SerializeField] private float doorOpenDuration;
        [SerializeField] private float targetLightIntensity;
        [SerializeField] private AudioBundle doorSfx;

        private IViewModeManager _viewModeManager;
        private ISoundPlayer _soundPlayer;
        /// <summary>
        /// The flag is set only once the camera has been checked, and only the feedback's
        /// OnComplete listener clears it. It blocks a second start for the whole camera move.
        /// </summary>
        private bool _isPlayingArmoryCutScene;

        #region Unity Lifecycle
        /// <summary>
        /// PlayArmoryCutSceneSequence reads _viewModeManager, so it can only run after Start has
        /// resolved it.
        /// </summary>
        private void Start()
        {
            _viewModeManager = CoreLifetimeScope.SharedContainer.Resolve<IViewModeManager>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }
        private void Test()
        {
            DataManager.Instance.SaveKeyPlayArmoryCutScene(false);
            DataManager.Instance.SaveKeyHadEnterArmoryRoom(false);
            PlayArmoryCutSceneSequence();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// The camera is checked first, so a missing virtual camera returns with nothing locked and
        /// no flag set. Next the played flag is saved and input is blocked. Both listeners are
        /// attached before the feedback is played, so OnPlay is registered in time.
        /// </summary>
        public void PlayArmoryCutSceneSequence()
        {

            if (_isPlayingArmoryCutScene)
                return;

            // Config Virtual Camera Position
            if (virtualCamera != null)
            {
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
                Debug.LogError($"Armory Cut Scene Bug: virtual camera null");
                return;
            }

            _isPlayingArmoryCutScene = true;
            // The played flag is saved before the scene finishes, so it is already set if the
            // feedback never completes.
            DataManager.Instance.SaveKeyPlayArmoryCutScene(true);
            UIGetInputRewired.Instance.StopInput = true;
            if (graphicRaycaster)
            {
                graphicRaycaster.enabled = false;
                graphicRaycaster.gameObject.SetActive(false);
            }
            // Beam intensity starts at 0 with change tracking on, so the tween's intensityGlobal
            // writes take effect during play. Each VFX child is stopped: particles are stopped and
            // cleared, and lights and shakers are switched off.
            cameraMoveFeedBack.Events.OnPlay.AddListener(() =>
            {
                // Enable volumetric - other should handles by feedback
                if (lightVFXDoor != null)
                {
                    lightVFXDoor.gameObject.SetActive(true);
                    lightVFXDoor.intensityGlobal = 0;
                    lightVFXDoor.trackChangesDuringPlaytime = true;
                }

                if (doorRight != null)
                {
                    doorRight.transform.localRotation = Quaternion.Euler(Vector3.zero);
                }

                // Reset Vfx
                if (vFXDoor != null && vFXDoor.Count > 0)
                {
                    foreach (GameObject vfx in vFXDoor)
                    {
                        ParticleSystem[] particleSystems = vfx.GetComponentsInChildren<ParticleSystem>();
                        if (particleSystems.Length > 0)
                        {
                            foreach (ParticleSystem ps in particleSystems)
                            {
                                // StopEmittingAndClear also removes particles already alive, so
                                // nothing from an earlier play remains visible.
                                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                            }
                        }

                        var lights = vfx.GetComponentsInChildren<Light>();
                        if (lights.Length > 0)
                        {
                            foreach (Light light in lights)
                            {
                                light.enabled = false;
                            }
                        }

                        // A disabled AutoShaker stops restarting its shaker every frame. Each
                        // VFX's shakers are switched back on only when that VFX's light tween
                        // completes.
                        AutoShaker[] shakers = vfx.GetComponentsInChildren<AutoShaker>();
                        if (shakers.Length > 0)
                        {
                            foreach (AutoShaker shaker in shakers)
                            {
                                shaker.enabled = false;
                            }
                        }
                        MMLightShaker[] shaker2s = vfx.GetComponentsInChildren<MMLightShaker>();
                        if (shaker2s.Length > 0)
                        {
                            foreach (MMLightShaker shaker in shaker2s)
                            {
                                shaker.enabled = false;
                            }
                        }
                    }
                }
            });
            // This runs when the camera move ends and does not wait for the VFX sequence. If
            // timeStartVFX plus doorOpenDuration is longer than the feedback, the tweens are still
            // running when input returns.
            cameraMoveFeedBack.Events.OnComplete.AddListener(() =>
            {
                virtualCamera.enabled = false;
                _isPlayingArmoryCutScene = false;
                UIGetInputRewired.Instance.StopInput = false;
                if (graphicRaycaster)
                {
                    graphicRaycaster.enabled = true;
                    graphicRaycaster.gameObject.SetActive(true);
                }
            });

            cameraMoveFeedBack.Initialization();
            cameraMoveFeedBack.PlayFeedbacks();
            StartCoroutine(ArmoryVFXRoutine());
        }
        private IEnumerator ArmoryVFXRoutine()
        {
            // For example, with timeStartVFX 1.5 and doorOpenDuration 2, the door starts opening
            // 1.5 s after PlayFeedbacks and the poses snap at 3.5 s.
            yield return new WaitForSeconds(timeStartVFX);

            Sequence vfxSequence = DOTween.Sequence();
            if (doorRight != null)
            {
                // Append places the door swing at time 0, and each later Join starts at that same
                // position, so all the tweens run together. OnStart is attached to the whole
                // sequence, so the door sound plays once as it starts, and only if the bundle has
                // clips.
                vfxSequence.Append(
                    DOTween.To(() => 0f, value =>
                    {
                        if (doorRight != null)
                        {
                            // The tween drives a plain value from 0 to 1. At 0 the door is at zero
                            // rotation, at 1 it is at rotation c1, and Quaternion.Lerp blends
                            // between them.
                            Quaternion lerpedRotation = Quaternion.Lerp(Quaternion.Euler(Vector3.zero), Quaternion.Euler(doorRightDefaultTransform.c1), value);
                            doorRight.transform.localRotation = lerpedRotation;
                        }
                    }, 1f, doorOpenDuration)
                )
                .OnStart(() =>
                {
                    if (doorSfx != null && doorSfx.audioClips.Count > 0)
                    {
                        _soundPlayer.PlayThrottledSFXSound(doorSfx);
                    }
                });
            }

            if (lightVFXDoor != null)
            {
                // Beam intensity rises linearly to targetLightIntensity; with a target of 4, a
                // value of 0.25 gives 1. This OnComplete belongs to the sequence, so tracking
                // turns off only after the final snap callback.
                vfxSequence.Join(
                    DOTween.To(() => 0f, value =>
                    {
                        if (lightVFXDoor != null)
                        {
                            float intensity = Mathf.Lerp(0f, targetLightIntensity, value);
                            lightVFXDoor.intensityGlobal = intensity;
                        }
                    }, 1f, doorOpenDuration)
                )
                .OnComplete(() =>
                {
                    lightVFXDoor.trackChangesDuringPlaytime = false;
                });
            }

            if (vFXDoor != null && vFXDoor.Count > 0)
            {
                foreach (GameObject vfx in vFXDoor)
                {
                    ParticleSystem[] particleSystems = vfx.GetComponentsInChildren<ParticleSystem>();
                    if (particleSystems.Length > 0)
                    {
                        foreach (ParticleSystem ps in particleSystems)
                        {
                            ps.Play();
                        }
                    }

                    vfxSequence.Join(
                        DOTween.To(() => 0f, value =>
                        {
                            // Lights are fetched on every update. Each one is re-enabled if off,
                            // and its intensity is set to value × 5, so it ends at 5 whatever
                            // intensity it was authored with.
                            Light[] lights = vfx.GetComponentsInChildren<Light>();
                            if (lights.Length > 0)
                            {
                                foreach (Light light in lights)
                                {
                                    if (!light.enabled)
                                        light.enabled = true;

                                    light.intensity = value * 5;
                                }
                            }

                        }, 1f, doorOpenDuration)
                        .OnComplete(() =>
                        {
                            AutoShaker[] shakers = vfx.GetComponentsInChildren<AutoShaker>();
                            if (shakers.Length > 0)
                            {
                                foreach (AutoShaker shaker in shakers)
                                {
                                    shaker.enabled = true;
                                }
                            }
                            MMLightShaker[] shaker2s = vfx.GetComponentsInChildren<MMLightShaker>();
                            if (shaker2s.Length > 0)
                            {
                                foreach (MMLightShaker shaker in shaker2s)
                                {
                                    shaker.enabled = true;
                                }
                            }
                        }));
                }
            }

            // Appended after the parallel tweens, this snaps both doors to their full stored
            // position, rotation and scale, and sets the beam to its target.
            vfxSequence.AppendCallback(() =>
            {
                if (doorLeft != null)
                {
                    doorLeft.transform.localPosition = doorLeftDefaultTransform.c0;
                    doorLeft.transform.localRotation = Quaternion.Euler(doorLeftDefaultTransform.c1);
                    doorLeft.transform.localScale = doorLeftDefaultTransform.c2;
                }
                if (doorRight != null)
                {
                    doorRight.transform.localPosition = doorRightDefaultTransform.c0;
                    doorRight.transform.localRotation = Quaternion.Euler(doorRightDefaultTransform.c1);
                    doorRight.transform.localScale = doorRightDefaultTransform.c2;
                }
                if (lightVFXDoor != null)
                {
                    lightVFXDoor.intensityGlobal = targetLightIntensity;
                }
            });
        }
        #endregion
    }
}
