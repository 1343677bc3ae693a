// Stand-in for UnityEngine.ParticleSystem: keeps its module settings and play state, emits nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] private MainSettings _main = new MainSettings();
        [SerializeField] private EmissionSettings _emission = new EmissionSettings();
        [SerializeField] private ShapeSettings _shape = new ShapeSettings();
        [SerializeField] private Color _startColor = Color.white;
        /// <summary>Whether the system plays: set by Play, cleared by Stop and by Simulate (which leaves it paused).</summary>
        private bool _playing;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public Color startColor
        {
            get => _startColor;
            set => _startColor = value;
        }

        /// <summary>Starts this system and the systems below it.</summary>
        public void Play()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ps._playing = true;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                ps._playing = false;
            }
        }

        /// <summary>Fast-forwards by <paramref name="t"/> seconds and leaves the system paused, as the engine does; there are no particles to move.</summary>
        public void Simulate(float t)
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ps._playing = false;
            }
        }

        [Serializable]
        private class MainSettings
        {
            public float duration = 5f;
            public bool loop = true;
            public float simulationSpeed = 1f;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSize = new MinMaxCurve(1f);
        }

        [Serializable]
        private class EmissionSettings
        {
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public List<Burst> bursts = new List<Burst>();
        }

        [Serializable]
        private class ShapeSettings
        {
            public MeshRenderer meshRenderer;
            public Vector3 scale = Vector3.one;
        }

        /// <summary>The system's main settings; a view that writes through to the system, as the engine's modules do.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            /// <summary>The length of one cycle in seconds.</summary>
            public float duration
            {
                get => _system._main.duration;
                set => _system._main.duration = value;
            }

            public bool loop
            {
                get => _system._main.loop;
                set => _system._main.loop = value;
            }

            public float simulationSpeed
            {
                get => _system._main.simulationSpeed;
                set => _system._main.simulationSpeed = value;
            }

            public MinMaxCurve startLifetime
            {
                get => _system._main.startLifetime;
                set => _system._main.startLifetime = value;
            }

            public MinMaxCurve startSize
            {
                get => _system._main.startSize;
                set => _system._main.startSize = value;
            }

            /// <summary>The start size's largest value; setting it scales the size (both ends of a range keep their ratio).</summary>
            public float startSizeMultiplier
            {
                get => _system._main.startSize.constantMax;
                set
                {
                    var size = _system._main.startSize;
                    float ratio = size.constantMax != 0f ? size.constantMin / size.constantMax : 1f;
                    _system._main.startSize = size.mode == ParticleSystemCurveMode.Constant
                        ? new MinMaxCurve(value)
                        : new MinMaxCurve(value * ratio, value);
                }
            }
        }

        /// <summary>The emission settings: the steady rate and the bursts.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) => _system = system;

            /// <summary>Particles emitted per second.</summary>
            public MinMaxCurve rateOverTime
            {
                get => _system._emission.rateOverTime;
                set => _system._emission.rateOverTime = value;
            }

            public int burstCount => _system._emission.bursts.Count;

            public void SetBursts(Burst[] bursts) => _system._emission.bursts = new List<Burst>(bursts);

            public Burst GetBurst(int index) => _system._emission.bursts[index];

            public void SetBurst(int index, Burst burst) => _system._emission.bursts[index] = burst;
        }

        /// <summary>The shape particles are emitted from.</summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system) => _system = system;

            public MeshRenderer meshRenderer
            {
                get => _system._shape.meshRenderer;
                set => _system._shape.meshRenderer = value;
            }

            public Vector3 scale
            {
                get => _system._shape.scale;
                set => _system._shape.scale = value;
            }
        }

        /// <summary>A number given as one constant or as a range between two constants.</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            internal ParticleSystemCurveMode mode;
            internal float constantMin;
            internal float constantMax;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A number of particles emitted at once at a time in the cycle, repeated a number of times every <see cref="repeatInterval"/> seconds.</summary>
        [Serializable]
        public struct Burst
        {
            private float _time;
            private int _cycleCount;
            public MinMaxCurve count;
            public float repeatInterval;

            public Burst(float time, MinMaxCurve count, int cycleCount, float repeatInterval)
            {
                _time = time;
                this.count = count;
                _cycleCount = cycleCount;
                this.repeatInterval = repeatInterval;
            }
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    internal enum ParticleSystemCurveMode
    {
        Constant = 0,
        TwoConstants = 3
    }
}
