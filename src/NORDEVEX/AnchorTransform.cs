/*
 * Holds a mounted transform, two timers, a random rotation and a particle whose position is copied
 * once from the given transform at construction.
 */
using UnityEngine;

namespace NORDEVEX
{
	public class AnchorTransform
	{
		public Transform mountedTransform;

		public float timer;

		public float timer2;

		public float randRotation;

		public Particle particle;

		public AnchorTransform(Transform tf, Transform mountedTransform)
		{
			this.mountedTransform = mountedTransform;
			particle = new Particle();
			particle.position = tf.position;
		}

		public class Particle
		{
			public Vector3 position;
		}
	}
}
