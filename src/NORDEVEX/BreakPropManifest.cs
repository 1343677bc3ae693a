using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The pieces each breakable prop falls apart into, per prop id and tile.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/BreakPropManifest")]
    public class BreakPropManifest : ScriptableObject
    {
        public List<BreakPropEntry> breakProps = new List<BreakPropEntry>();

        /// <summary>
        /// The pieces of the entry for this prop and tile; an empty list when there is none, so the
        /// prop just disappears.
        /// </summary>
        public List<BreakPieceData> GetListPiecesData(EntityPropID propID, int tile)
        {
            BreakPropEntry entry = breakProps.Find(x => x.propID == propID && x.tile == tile);
            if (entry == null || entry.pieces == null)
            {
                return new List<BreakPieceData>();
            }
            return entry.pieces;
        }

        [Serializable]
        public class BreakPropEntry
        {
            public EntityPropID propID;
            public int tile;
            public List<BreakPieceData> pieces = new List<BreakPieceData>();
        }
    }
}
