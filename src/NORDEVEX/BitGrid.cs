/*
 * Stores a fixed-size grid of boolean flags in one flat array laid out row by row. The indexers
 * check bounds and throw for cells off the grid, so callers test Contains first when a position
 * may lie outside.
 */
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A width x height grid of flags, all false at first.
    /// </summary>
    public class BitGrid
    {
        private readonly int _width;
        private readonly int _height;
        private readonly bool[] _bits;

        public BitGrid(int width, int height)
        {
            // Negative sizes clamp to zero, giving an empty grid on which every cell access
            // throws.
            _width = Mathf.Max(0, width);
            _height = Mathf.Max(0, height);
            _bits = new bool[_width * _height];
        }

        public int Width => _width;
        public int Height => _height;

        public bool this[int x, int y]
        {
            get => _bits[Index(x, y)];
            set => _bits[Index(x, y)] = value;
        }

        public bool this[Vector2Int position]
        {
            get => this[position.x, position.y];
            set => this[position.x, position.y] = value;
        }

        public bool Contains(Vector2Int position)
        {
            return position.x >= 0 && position.x < _width && position.y >= 0 && position.y < _height;
        }

        /// <summary>
        /// Clears every flag.
        /// </summary>
        public void Reset()
        {
            SetAll(false);
        }

        public void SetAll(bool value)
        {
            for (var i = 0; i < _bits.Length; i++)
            {
                _bits[i] = value;
            }
        }

        private int Index(int x, int y)
        {
            if (x < 0 || x >= _width || y < 0 || y >= _height)
            {
                throw new System.IndexOutOfRangeException($"Cell ({x}, {y}) is outside the {_width}x{_height} grid");
            }

            // Row-major layout: in a grid 4 cells wide, cell (2, 1) is at 1 * 4 + 2 = 6.
            return y * _width + x;
        }
    }
}
