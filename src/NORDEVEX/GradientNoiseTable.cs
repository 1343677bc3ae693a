/*
 * Noise table of Vector2 gradients that plugs in GradientNoisePolicy as its sampler.
 */
using UnityEngine;

namespace NORDEVEX
{
	public class GradientNoiseTable : NoiseTable<Vector2>
	{
		protected override INoisePolicy<Vector2> CreateNoisePolicy()
		{
			return new GradientNoisePolicy();
		}
	}
}
