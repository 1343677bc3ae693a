// Stand-in for NodeCanvas.Composites.Sequence: runs its children in order until one fails or runs; succeeds when all succeed.
using System;
using System.Collections.Generic;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;

namespace NodeCanvas.Composites
{
    [Serializable]
    public class Sequence : BTNode
    {
        public List<BTNode> children = new List<BTNode>();

        private int _current;

        internal override Status Tick(BehaviourTreeOwner owner, IBlackboard blackboard)
        {
            for (; _current < children.Count; _current++)
            {
                var status = children[_current].Tick(owner, blackboard);
                if (status == Status.Running)
                {
                    return Status.Running;
                }
                if (status == Status.Failure)
                {
                    _current = 0;
                    return Status.Failure;
                }
            }
            _current = 0;
            return Status.Success;
        }

        internal override void Reset()
        {
            foreach (var child in children)
            {
                child.Reset();
            }
            _current = 0;
        }
    }
}
