// Stand-in for UnityEngine.LayerMask (the engine's bit mask of layers, and the layer-name table), members that src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        /// <summary>Layer names and numbers: the engine's built-in layers; a user layer gets a number on first lookup.</summary>
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
        };

        private const int FirstUserLayer = 8;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// The layer number of a layer name, -1 for a blank name. The game's layer table (its project settings)
        /// is not part of the code, so each new user layer name takes the next free number from 8 to 31;
        /// -1 once all are taken.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (Layers)
            {
                if (Layers.TryGetValue(layerName, out int layer))
                {
                    return layer;
                }
                int next = FirstUserLayer + Layers.Count - 5;
                if (next > 31)
                {
                    return -1;
                }
                Layers[layerName] = next;
                return next;
            }
        }
    }
}
