using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A camera angle: rotation, field of view and follow offset of the tracking camera.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/VirtualCameraProfile")]
    public class VirtualCameraProfile : ScriptableObject
    {
        /// <summary>Saved in the settings to remember the chosen angle.</summary>
        public string profileName;
        /// <summary>Names the angle's term ("UI_Settings_CameraAngle_{profileType}").</summary>
        public string profileType;
        public Vector3 cameraRotation;
        public float verticalFOV = 40f;
        public Vector3 followOffset;
    }
}
