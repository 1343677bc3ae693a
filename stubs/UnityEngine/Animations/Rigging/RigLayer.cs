// Stand-in for UnityEngine.Animations.Rigging.RigLayer: one rig in a RigBuilder's list.
using System;

namespace UnityEngine.Animations.Rigging
{
    [Serializable]
    public class RigLayer
    {
        [SerializeField] private Rig m_Rig;

        private RigLayer()
        {
        }

        public RigLayer(Rig rig)
        {
            m_Rig = rig;
        }

        public Rig rig => m_Rig;
    }
}
