using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A width x height grid of cells addressed by (x, y) from (0, 0).
    /// </summary>
    public class Grid<T>
    {
        private readonly int _width;
        private readonly int _height;
        private readonly T[,] _cells;

        /// <summary>
        /// A grid whose cells start as default (null for reference types).
        /// </summary>
        public Grid(int width, int height)
        {
            _width = Mathf.Max(0, width);
            _height = Mathf.Max(0, height);
            _cells = new T[_width, _height];
        }

        /// <summary>
        /// A grid whose cells are made by createCell(grid, x, y), row by row from the bottom.
        /// </summary>
        public Grid(int width, int height, Func<Grid<T>, int, int, T> createCell) : this(width, height)
        {
            for (var y = 0; y < _height; y++)
            {
                for (var x = 0; x < _width; x++)
                {
                    _cells[x, y] = createCell(this, x, y);
                }
            }
        }

        public int Width => _width;
        public int Height => _height;

        public T this[Vector2Int position]
        {
            get => _cells[position.x, position.y];
            set => _cells[position.x, position.y] = value;
        }

        public bool Contains(Vector2Int position)
        {
            return position.x >= 0 && position.x < _width && position.y >= 0 && position.y < _height;
        }

        /// <summary>
        /// Every cell position, row by row from the bottom, left to right.
        /// </summary>
        public IEnumerable<Vector2Int> AllCells()
        {
            for (var y = 0; y < _height; y++)
            {
                for (var x = 0; x < _width; x++)
                {
                    yield return new Vector2Int(x, y);
                }
            }
        }

        /// <summary>
        /// The positions, in AllCells order, of the cells that match.
        /// </summary>
        public IEnumerable<Vector2Int> AllCellsWhere(Func<T, bool> predicate)
        {
            foreach (var position in AllCells())
            {
                if (predicate(this[position]))
                {
                    yield return position;
                }
            }
        }

        /// <summary>
        /// Copies every cell of source to the same position moved by the offset; cells that land
        /// outside this grid are dropped, and cells not covered keep their value.
        /// </summary>
        public void Copy(Grid<T> source, int offsetX, int offsetY)
        {
            foreach (var position in source.AllCells())
            {
                var target = new Vector2Int(position.x + offsetX, position.y + offsetY);
                if (Contains(target))
                {
                    this[target] = source[position];
                }
            }
        }
    }
}
