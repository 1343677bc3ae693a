using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A particle effect shown on UI: plays and stops every particle system under it.
    /// </summary>
    public class UIParticleEffect : MonoBehaviour
    {
        public void Play()
        {
            foreach (var particle in GetComponentsInChildren<ParticleSystem>(true))
            {
                particle.Play();
            }
        }

        public void Stop()
        {
            foreach (var particle in GetComponentsInChildren<ParticleSystem>(true))
            {
                particle.Stop();
            }
        }
    }
}
