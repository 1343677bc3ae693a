using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A shape on a small grid: mask[x, row] is true for the cells inside the shape. Rows are
    /// stored top first, so grid cell (x, y), counted from the bottom, is mask[x, height - y - 1].
    /// Used for item shapes and for a character's starting inventory.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Inventory/Mask")]
    public class ScriptableMask : ScriptableObject
    {
        public bool[,] mask = new bool[1, 1] { { true } };

        /// <summary>
        /// Number of cells inside the shape.
        /// </summary>
        public int StartCellNumber
        {
            get
            {
                var count = 0;
                foreach (var cell in mask)
                {
                    if (cell)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// True when grid cell (x, y), y counted from the bottom, is inside the shape.
        /// </summary>
        public bool ContainsCell(int x, int y)
        {
            var width = mask.GetLength(0);
            var height = mask.GetLength(1);
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return false;
            }

            return mask[x, height - y - 1];
        }
    }
}
