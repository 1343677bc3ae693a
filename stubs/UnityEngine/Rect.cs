// Stand-in for UnityEngine.Rect (the engine's 2D rectangle: position and size), members that src/ calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }

        public Vector2 size => new Vector2(width, height);

        /// <summary>The corner with the smallest x and y.</summary>
        public Vector2 min => new Vector2(x, y);
    }
}
