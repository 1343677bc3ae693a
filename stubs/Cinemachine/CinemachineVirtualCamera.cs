// Stand-in for Cinemachine.CinemachineVirtualCamera: a virtual camera's settings (target, lens) and its pipeline stages; it moves no camera.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = LensSettings.Default;

        [SerializeField] private Transform _follow;

        public Transform Follow
        {
            get => _follow;
            set => _follow = value;
        }

        /// <summary>The pipeline stage of that kind: a component on this camera's object or below it; null when there is none.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }
}
