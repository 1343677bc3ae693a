/*
 * Keeps a Feedbacks shaker running continuously: each frame it starts the shaker when it is not
 * shaking, and stops it if it is shaking while its component is disabled.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

namespace NORDEVEX
{
    public class AutoShaker : MonoBehaviour
    {
        [SerializeField] private MMShaker targetShaker;

        private void Update()
        {
            if (targetShaker != null)
            {
                if (!targetShaker.Shaking)
                {
                    targetShaker.StartShaking();
                }
                else
                {
                    if (!targetShaker.enabled)
                    {
                        targetShaker.Stop();
                    }
                }
            }
        }
    }
}
