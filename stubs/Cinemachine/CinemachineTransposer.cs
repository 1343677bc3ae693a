// Stand-in for Cinemachine.CinemachineTransposer: the body stage's follow offset and damping (kept, not applied).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);

        public float m_XDamping = 1f;

        public float m_YDamping = 1f;

        public float m_ZDamping = 1f;
    }
}
