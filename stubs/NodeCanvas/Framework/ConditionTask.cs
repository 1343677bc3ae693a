// Stand-in for NodeCanvas.Framework.ConditionTask: a check that passes or fails each time it is ticked.
using System;
using UnityEngine;

namespace NodeCanvas.Framework
{
    [Serializable]
    public abstract class ConditionTask : Task
    {
        protected virtual bool OnCheck() => true;

        internal bool Check(Component agent, MonoBehaviour runner, IBlackboard blackboard)
            => Set(agent, runner, blackboard) && OnCheck();
    }
}
