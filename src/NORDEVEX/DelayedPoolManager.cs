/*
 * Keeps pooled objects for a given delay and then hands each one to PoolManager.Release during
 * Update. AddToPoolLater is the only way to queue an object. Instance returns the registered
 * manager, or builds one on a new GameObject when none is registered. Awake registers the first
 * manager that wakes, and OnDestroy clears the registration again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Gives pooled objects back to their pool after a delay. Instance is the scene's one, made
    /// on first use when the scene has none.
    /// </summary>
    public class DelayedPoolManager : MonoBehaviour
    {
        private struct PendingRelease
        {
            public GameObject instance;
            public float timeLeft;
        }

        private static DelayedPoolManager _instance;
        private readonly List<PendingRelease> _pending = new List<PendingRelease>();

        public static DelayedPoolManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("DelayedPoolManager").AddComponent<DelayedPoolManager>();
                }

                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnDestroy()
        {
            // Only the registered manager clears the static, so destroying a stray duplicate
            // leaves the live manager in place.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public void AddToPoolLater(GameObject instance, float delay)
        {
            _pending.Add(new PendingRelease { instance = instance, timeLeft = delay });
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            // Walking backwards lets RemoveAt drop an entry without skipping the one after it.
            for (int i = _pending.Count - 1; i >= 0; i--)
            {
                var pending = _pending[i];
                // A delay of 0.5 s at 60 fps runs out after about 30 frames, and a zero or
                // negative delay releases on the next Update.
                pending.timeLeft -= deltaTime;
                if (pending.timeLeft > 0f)
                {
                    // PendingRelease is a struct, so the reduced copy must be written back or the
                    // countdown would never advance.
                    _pending[i] = pending;
                    continue;
                }

                _pending.RemoveAt(i);
                PoolManager.Release(pending.instance);
            }
        }
    }
}
