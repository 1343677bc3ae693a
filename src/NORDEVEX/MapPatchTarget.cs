/*
 * Serializable target position paired with a list of PieceID values.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public struct MapPatchTarget
    {
        public PlacePosition targetPosition;
        public List<PieceID> patchIds;
    }
}
