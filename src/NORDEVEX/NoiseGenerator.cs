using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Decides from gradient noise whether a prop goes on a cell. The same URandom seed gives the
    /// same pattern.
    /// </summary>
    public class NoiseGenerator
    {
        private readonly NoiseSetting _setting;
        private GradientNoiseTable _noiseTable;

        public NoiseGenerator(NoiseSetting setting)
        {
            _setting = setting;
        }

        public void Init(global::URandom uRandom)
        {
            _noiseTable = new GradientNoiseTable();
            _noiseTable.Init(_setting.tableSize, uRandom);
        }

        /// <summary>
        /// Samples the noise at the position scaled by the setting, remapped from -1..1 to 0..1,
        /// into value; true when it reaches the threshold.
        /// </summary>
        public bool Generate(Vector2 position, ref float value)
        {
            float noise = _noiseTable.GetNoise(position.x * _setting.scale, position.y * _setting.scale);
            value = (noise + 1f) * 0.5f;
            return value >= _setting.threshold;
        }
    }
}
