/*
 * Recolors each trail point from its speed every time the trail updates its points. Speeds from
 * minSpeed to maxSpeed map onto the gradient from start to end.
 */
using UnityEngine;

namespace Ara {
    [RequireComponent(typeof(AraTrail))]
    public class ColorFromSpeed : MonoBehaviour
    {
        private AraTrail trail;

        [Tooltip("Maps trail speed to color. Control how much speed is transferred to the trail by setting inertia > 0. The trail will be colorized even if physics are disabled. ")]
        public Gradient colorFromSpeed = new Gradient();

        [Tooltip("Max speed used to map speed to color.")]
        public float maxSpeed = 5f;

        [Tooltip("Min speed used to map speed to color.")]
        public float minSpeed = 0f;

        void OnEnable ()
        {
            trail = GetComponent<AraTrail>();
            trail.onUpdatePoints += SetColorFromSpeed;
        }

        void OnDisable ()
        {
            trail.onUpdatePoints -= SetColorFromSpeed;
        }

        void SetColorFromSpeed()
        {
            // The range is clamped to a tiny positive value so the division stays finite when
            // maxSpeed is equal to or below minSpeed.
            float intervalSpeed = Mathf.Max(0.00001f, maxSpeed - minSpeed);

            for (int i = 0; i < trail.points.Count; i++)
            {
                var point = trail.points[i];
                // Example: min 0, max 5 and speed 2.5 give 0.5, the gradient's middle. Speeds
                // outside the range give values outside 0..1.
                point.color = colorFromSpeed.Evaluate((point.velocity.magnitude - minSpeed) / intervalSpeed);
                trail.points[i] = point;
            }
        }
    }
}
