using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Finds an instantiated floor object by its rounded grid key and piece kind.
    /// </summary>
    public struct PieceKey : IEquatable<PieceKey>
    {
        public Vector3Int key;
        public PieceID piece;

        public bool Equals(PieceKey other)
        {
            return key == other.key && piece == other.piece;
        }

        public override bool Equals(object obj)
        {
            return obj is PieceKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return key.GetHashCode() * 31 + (int)piece;
        }
    }
}
