using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An anchor handed out by an anchor provider; id -1 means none was free.
    /// </summary>
    public struct AnchorHandle
    {
        public int id;
        public Transform transform;
    }
}
