/*
 * Turns how long the hero has been accelerating into a speed bonus by mapping the movement
 * provider's timer onto a configured bonus range; the tooltip is a fixed translated term.
 */
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/AcceleratorSpeedResolver")]
	public class AcceleratorSpeedResolver : DynamicPowerUpResolver
	{
		public Vector2 accelerationTimeRange;
		public Vector2 speedBonusRange;

		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// Example: time range 1..3 and a timer of 2 give 0.5, so bonus range 10..20 yields 15.
			// Timers outside the range stick to the range ends.
			float num = Mathf.Clamp01(Mathf.InverseLerp(this.accelerationTimeRange.x, this.accelerationTimeRange.y, moveProvider.AccelerationTimer));
			return Mathf.Lerp(this.speedBonusRange.x, this.speedBonusRange.y, num);
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			this.isTranslate = true;
			return TranslationUtil.GetTermTranslationSafe("AcceleratorSpeedResolver_StraightLine");
		}
	}
}
