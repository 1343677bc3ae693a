// Stand-in for UnityEngine.AnimationCurve (the engine's keyframed float curve), members that src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keys sorted by time; between two keys the value follows the cubic Hermite segment given by their
    /// values and tangents (an infinite tangent holds the left value: a step). Before the first key and
    /// after the last the curve holds the end values (the engine's default clamp wrap mode).
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null)
            {
                _keys.AddRange(keys);
                _keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => _keys.Count;

        public Keyframe this[int index] => _keys[index];

        public float Evaluate(float time)
        {
            int n = _keys.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1 || time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            if (time >= _keys[n - 1].time)
            {
                return _keys[n - 1].value;
            }
            int i = 1;
            while (_keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = _keys[i - 1];
            Keyframe k1 = _keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
