/*
 * Condition that passes only when the agent has a BossControllerBase whose IsReady is true. A
 * missing controller is logged in OnInit and makes every check return false.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NORDEVEX
{
    public class IsBossReady : ConditionTask
    {
        private BossControllerBase bossController;

        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();

            if (!bossController)
            {
                Debug.Log("Check Boss Ready : bossController NULL");
            }

            return base.OnInit();
        }

        protected override bool OnCheck()
        {
            return (bossController && bossController.IsReady);
        }
    }
}
