/*
 * Behaviour-tree condition that passes while the boss's HealthProgress is strictly above the
 * threshold. A value equal to the threshold fails.
 */
using UnityEngine;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;

namespace NORDEVEX
{
    public class CheckBossHealth : ConditionTask
    {
        public BBParameter<float> healthThreshold; 

        BossControllerBase bossController;

        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();
            if (!bossController)
            {
                Debug.Log($"Check Boss Health : bossController Null");
            }
            return base.OnInit();
        }

        protected override bool OnCheck()
        {
            return bossController.HealthProgress > healthThreshold.value;
        }
    }
}
