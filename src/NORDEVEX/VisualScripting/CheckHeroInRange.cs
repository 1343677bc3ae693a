/*
 * Behaviour tree condition that passes while the hero's distance to the boss lies strictly between
 * rangeMin and rangeMax, and fails while the boss is not ready.
 */
using System;
using NORDEVEX;
using UnityEngine;
using NORDEVEX.VisualScripting;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using Random = UnityEngine.Random;
using VContainer;

namespace NORDEVEX.VisualScripting
{
	public class CheckHeroInRange : ConditionTask
	{
		public BBParameter<float> rangeMin;
		public BBParameter<float> rangeMax;
		
		private BossControllerBase bossController;
		private ICharacterStatProvider characterStatProvider;
		
		protected override string OnInit()
		{
			bossController = agent.GetComponent<BossControllerBase>();
			// A missing BossControllerBase is only logged; OnInit still completes.
			if(!bossController){Debug.Log("Check Hero In Range : bossController Null");}
			characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
			return base.OnInit();
		}


		protected override bool OnCheck()
		{
			if (!bossController.IsReady)
			{
				return false;
			}
			float dis = Vector3.Distance(characterStatProvider.HeroPosition, bossController.BossPosition);
			// Both bounds are exclusive: with rangeMin 2 and rangeMax 10, a distance of 5 passes
			// while 2 or 10 fails.
			return (dis < rangeMax.value) && (dis > rangeMin.value);
		}
	}
}
