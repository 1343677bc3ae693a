/*
 * Switches the scene's camera setup among default, inventory and armory views. Each Switch method
 * sets which target transforms and post-processing volume are active, the main camera's culling
 * mask, and which of three Cinemachine virtual cameras stays enabled. It then plays a feedback and
 * records the mode. Separately, MMGameEvents for the camera background toggle the main camera
 * between its Awake-time clear flags and a solid colour. SwitchToViewMode calls these methods only
 * when the requested mode differs from the recorded one.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class ViewModeManager : MonoBehaviour, IViewModeManager, MMEventListener<MMGameEvent>
    {
        [SerializeField] private Camera             mainCamera;
        [SerializeField] private LayerMask          cullingMaskDefault;
        [SerializeField] private LayerMask          cullingMaskInventoryMode;
        [SerializeField] private LayerMask          cullingMaskArmoryMode;
        [SerializeField] private CinemachineVirtualCamera camDefaultMode;
        [SerializeField] private CinemachineVirtualCamera camInventoryMode;
        [SerializeField] private CinemachineVirtualCamera camArmoryMode;
        [SerializeField] private MMF_Player         feedbackToDefaultMode;
        [SerializeField] private MMF_Player         feedbackToInventoryMode;
        [SerializeField] private MMF_Player         feedbackToArmoryMode;
        [Header("Volumes")]
        [SerializeField] private Volume             mainVolume;
        [SerializeField] private Volume             volumeInventoryMode;
        [Header("Default Mode Targets")]
        [SerializeField] private List<Transform>    targetTransformsDefaultMode;
        [Header("Inventory Mode Targets")]
        [SerializeField] private List<Transform>    targetTransformsInventoryMode;
        [Header("Setup Camera Armory Mode")]
        [SerializeField] private Color              solidColor;
        
        /// <summary>
        /// Captured from mainCamera in Awake so that later switches can restore it.
        /// </summary>
        private CameraClearFlags _cameraClearFlagDefault;
        
        private ViewMode _currentViewMode;
        private ViewMode CurrentViewMode => _currentViewMode;

        /// <summary>
        /// Exposes the default virtual camera's transform.
        /// </summary>
        public Transform CameraDefault => camDefaultMode.gameObject.transform;

        private void Awake()
        {
            if(mainCamera != null)
            {
                _cameraClearFlagDefault = mainCamera.clearFlags;
            }
        }
        
        /// <summary>
        /// Listening to the MoreMountains event manager is tied to the enabled state, so a disabled
        /// manager ignores background events.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening();
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            // Event names must match exactly; any other event is ignored.
            switch (gameEvent.EventName)
            {
                case "CameraBackGroundDefault":
                    mainCamera.clearFlags = _cameraClearFlagDefault;
                    break;
                // The armory background is set by this event rather than by SwitchToArmoryMode,
                // which leaves clearFlags untouched.
                case "CameraBackGroundArmory":
                    mainCamera.clearFlags = CameraClearFlags.SolidColor;
                    mainCamera.backgroundColor = solidColor;
                    break;
            }
        }

        /// <summary>
        /// Shows the default targets, hides the inventory ones and leaves the default virtual
        /// camera as the only one enabled; it also raises OnViewModeChanged.
        /// </summary>
        public void SwitchToDefaultMode()
        {
            targetTransformsDefaultMode.ForEach(x=> x.gameObject.SetActive(true));
            targetTransformsInventoryMode.ForEach(x => x.gameObject.SetActive(false));
            
            mainCamera.cullingMask = cullingMaskDefault;
            camDefaultMode.enabled = true;
            camInventoryMode.enabled = false;
            camArmoryMode.enabled = false;

            mainVolume.gameObject.SetActive(true);
            volumeInventoryMode.gameObject.SetActive(false);
            
            if (feedbackToDefaultMode)
            {
                feedbackToDefaultMode.PlayFeedbacks();
            }
            
            _currentViewMode = ViewMode.Default;
            OnViewModeChanged?.Invoke(_currentViewMode);
        }
        
        public void SwitchToInventoryMode()
        {
            targetTransformsDefaultMode.ForEach(x => x.gameObject.SetActive(false));
            targetTransformsInventoryMode.ForEach(x => x.gameObject.SetActive(true));
            
            // Restores the captured clear flags so that a solid armory background does not carry
            // into the inventory view.
            mainCamera.clearFlags = _cameraClearFlagDefault;
            mainCamera.cullingMask = cullingMaskInventoryMode;
            camInventoryMode.enabled = true;
            camDefaultMode.enabled = false;
            camArmoryMode.enabled = false;
            
            mainVolume.gameObject.SetActive(false);
            volumeInventoryMode.gameObject.SetActive(true);
            
            if (feedbackToDefaultMode)
            {
                feedbackToDefaultMode.PlayFeedbacks();
            }
              
            _currentViewMode = ViewMode.Inventory;
        }

        /// <summary>
        /// Keeps the default targets and main volume visible, as the default mode does, but uses
        /// the armory culling mask and points the armory virtual camera at followTransform.
        /// </summary>
        public void SwitchToArmoryMode(Transform followTransform)
        {
            targetTransformsDefaultMode.ForEach(x=> x.gameObject.SetActive(true));
            targetTransformsInventoryMode.ForEach(x=> x.gameObject.SetActive(false));
            
            mainCamera.cullingMask = cullingMaskArmoryMode;
            camArmoryMode.enabled = true;
            camDefaultMode.enabled = false;
            camInventoryMode.enabled = false;
            
            camArmoryMode.Follow = followTransform;
            
            mainVolume.gameObject.SetActive(true);
            volumeInventoryMode.gameObject.SetActive(false);
            
            if (feedbackToArmoryMode)
            {
                feedbackToArmoryMode.PlayFeedbacks();
            }

            _currentViewMode = ViewMode.Armory;
        }

        /// <summary>
        /// Raised by SwitchToDefaultMode with the new mode.
        /// </summary>
        public event Action<ViewMode> OnViewModeChanged;

        public void SwitchToViewMode(ViewMode viewMode)
        {
            // Requests for the current mode are ignored. Armory is matched but switches nothing
            // here; the armory view is set only through SwitchToArmoryMode, which takes the
            // transform to follow. Unlisted values return.
            if (viewMode != _currentViewMode)
            {
                switch (viewMode)
                {
                    case ViewMode.Default:
                        SwitchToDefaultMode();
                        break;
                    case ViewMode.Inventory:
                        SwitchToInventoryMode();
                        break;
                    case ViewMode.Armory:
                        break;
                    default:
                        return;
                }
            }
        }
    }
}
