using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Layers of spots around the hero where persistent anchors can sit. Layers are tried in
    /// order; a spot counts when it looks at the target within the layer's angle and no other
    /// anchor of the layer is nearer than its minimum distance.
    /// </summary>
    [CreateAssetMenu(menuName = "NORDEVEX/Anchor Profile")]
    public class AnchorProfile : ScriptableObject
    {
        [Serializable]
        public class AnchorLayer
        {
            /// <summary>Spots in the hero's local space, before scale.</summary>
            public VectorStream3 curve = new VectorStream3();
            public float scale = 1f;
            public float layerHeight;
            public float mininumDistance;
            /// <summary>Half-angle of the cone (from the hero through the spot) the target must be in.</summary>
            public float anchorLookAtAngleRadian;
        }

        public List<AnchorLayer> layers = new List<AnchorLayer>();
    }
}
