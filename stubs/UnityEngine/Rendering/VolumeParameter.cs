// Stand-in for UnityEngine.Rendering.VolumeParameter<T> and its float kinds: an effect's setting, with its value and whether it overrides.
using System;

namespace UnityEngine.Rendering
{
    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;

        public bool overrideState;

        public VolumeParameter()
        {
        }

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }

        /// <summary>Sets the value and marks the parameter as overriding.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    /// <summary>A float kept between a smallest and a largest value.</summary>
    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        [SerializeField] private float _min;
        [SerializeField] private float _max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            _min = min;
            _max = max;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, _min, _max);
        }
    }
}
