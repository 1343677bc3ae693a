// Stand-in for NodeCanvas.BehaviourTrees' nodes: a node of a behaviour tree, and the leaves that run an action or check a condition.
using System;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
    [Serializable]
    public abstract class BTNode
    {
        /// <summary>Ticks the node for the owner that runs the tree.</summary>
        internal abstract Status Tick(BehaviourTreeOwner owner, IBlackboard blackboard);

        /// <summary>Stops what runs below the node, so the next tick starts it afresh.</summary>
        internal abstract void Reset();
    }

    /// <summary>Runs its action: Running until the action ends, then its result.</summary>
    [Serializable]
    public class ActionNode : BTNode
    {
        public ActionTask action;

        public ActionNode()
        {
        }

        public ActionNode(ActionTask action)
        {
            this.action = action;
        }

        internal override Status Tick(BehaviourTreeOwner owner, IBlackboard blackboard)
            => action == null ? Status.Success : action.Execute(owner, owner, blackboard);

        internal override void Reset() => action?.Interrupt();
    }

    /// <summary>Checks its condition: Success when it passes, Failure otherwise.</summary>
    [Serializable]
    public class ConditionNode : BTNode
    {
        public ConditionTask condition;

        public ConditionNode()
        {
        }

        public ConditionNode(ConditionTask condition)
        {
            this.condition = condition;
        }

        internal override Status Tick(BehaviourTreeOwner owner, IBlackboard blackboard)
            => condition == null || condition.Check(owner, owner, blackboard) ? Status.Success : Status.Failure;

        internal override void Reset()
        {
        }
    }
}
