// Stand-in for NodeCanvas.BehaviourTrees.BehaviourTree: a tree asset from its root node, ticked again from the root once it completes.
using NodeCanvas.Framework;

namespace NodeCanvas.BehaviourTrees
{
    public class BehaviourTree : Graph
    {
        public BTNode primeNode;

        internal Status Tick(BehaviourTreeOwner owner, IBlackboard blackboard)
            => primeNode == null ? Status.Resting : primeNode.Tick(owner, blackboard);

        internal void Stop() => primeNode?.Reset();
    }
}
