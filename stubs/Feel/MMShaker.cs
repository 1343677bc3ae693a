// Stand-in for MoreMountains.Feedbacks.MMShaker (Feel): shakes for ShakeDuration once started; moves nothing.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMShaker : MonoBehaviour
    {
        public float ShakeDuration = 0.2f;

        private float _shakeStartedAt;

        public bool Shaking { get; private set; }

        public virtual void StartShaking()
        {
            Shaking = true;
            _shakeStartedAt = Time.time;
        }

        public virtual void Stop() => Shaking = false;

        /// <summary>Only an enabled shaker counts its time: a disabled one keeps shaking until stopped.</summary>
        protected virtual void Update()
        {
            if (Shaking && Time.time - _shakeStartedAt >= ShakeDuration)
            {
                Shaking = false;
            }
        }
    }
}
