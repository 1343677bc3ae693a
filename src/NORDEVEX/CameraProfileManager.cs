/*
 * Applies camera profiles to a Cinemachine virtual camera; each profile sets the camera rotation,
 * the vertical field of view and the Transposer follow offset. Awake applies the default profile
 * and subscribes to run end, which reapplies that default. SwitchNextCameraProfile cycles through
 * the profile list with wrap-around.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using Cinemachine;
using System;

namespace NORDEVEX
{ 
    /// <summary>
    /// Responsible for switching between different definded camera angle and FOV
    /// </summary>
    public class CameraProfileManager : MonoBehaviour
    {
        [SerializeField] private List<VirtualCameraProfile> profiles;
        public List<VirtualCameraProfile> Profiles => profiles;
        [SerializeField] private CinemachineVirtualCamera targetCamera;
        [SerializeField] private VirtualCameraProfile defaultCameraAngle;
        /// <summary>
        /// Starts at 0 and is not reset by OnRunEnd, so cycling after a run resumes from the last
        /// selected profile.
        /// </summary>
        private int _selectedProfileIndex;

        private CinemachineTransposer _transposer;

        private void Awake()
        {
            TAGameManager.Instance.OnRunEnd += OnRunEnd;
            SetProfile(defaultCameraAngle, false);
        }
        
        public void SetProfile(VirtualCameraProfile profile,  bool transition)
        {
            if (_transposer == null)
            {
                // The Transposer is fetched on first use and cached; that first use is the
                // SetProfile call in Awake.
                _transposer = targetCamera.GetCinemachineComponent<CinemachineTransposer>();
            }
            
            targetCamera.transform.rotation = Quaternion.Euler(profile.cameraRotation); 
            targetCamera.m_Lens.FieldOfView = profile.verticalFOV;
            _transposer.m_FollowOffset = profile.followOffset;
        }


        public void OnRunEnd()
        {
            SetProfile(defaultCameraAngle, false);
        }

        public void SwitchNextCameraProfile()
        {
            // With zero or one profile there is nothing to cycle to, so the camera stays as it is.
            if (profiles.Count <= 1)
            {
                return;
            }
            // The first switch from 0 goes to index 1, so profiles[0] is reached only after
            // wrapping. With 3 profiles at index 2, (2 + 1) % 3 gives 0.
            int newIndex = (_selectedProfileIndex + 1) % profiles.Count;
            _selectedProfileIndex = newIndex;
            SetProfile(profiles[_selectedProfileIndex], true);
        }

    }

    

}
