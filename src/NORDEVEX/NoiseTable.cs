using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A square table of random corner values that tiles: cell (x, y) takes its corners from the
    /// table at x, x + 1, y and y + 1, wrapped to the table size. The subclass's policy gives the
    /// random values and the sampling.
    /// </summary>
    public abstract class NoiseTable<T> : INoiseTable<T>
    {
        private T[,] _table;
        private int _size;
        private INoisePolicy<T> _noisePolicy;

        protected abstract INoisePolicy<T> CreateNoisePolicy();

        public void Init(int InSize, global::URandom uRandom)
        {
            _size = Mathf.Max(1, InSize);
            _noisePolicy = CreateNoisePolicy();
            _table = new T[_size, _size];
            for (int x = 0; x < _size; x++)
            {
                for (int y = 0; y < _size; y++)
                {
                    _table[x, y] = _noisePolicy.GetRandom(uRandom);
                }
            }
        }

        public float GetNoise(float u, float v)
        {
            return _noisePolicy.Sample(u, v, this);
        }

        public NoiseTableCell<T> GetCell(float x, float y)
        {
            int x0 = Wrap(Mathf.FloorToInt(x));
            int y0 = Wrap(Mathf.FloorToInt(y));
            int x1 = Wrap(x0 + 1);
            int y1 = Wrap(y0 + 1);
            return new NoiseTableCell<T>
            {
                N00 = _table[x0, y0],
                N10 = _table[x1, y0],
                N01 = _table[x0, y1],
                N11 = _table[x1, y1]
            };
        }

        private int Wrap(int index)
        {
            int wrapped = index % _size;
            return wrapped < 0 ? wrapped + _size : wrapped;
        }
    }
}
