using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// Base for node settings that can build an action node or wrap themselves as a tree node.
    /// </summary>
    public abstract class AIActionNodeAttributesBase : BehaviourTreeNodeAttributesBase<AIContext>
    {
        public abstract AIActionNodeBase CreateActionNode();

        /// <summary>
        /// Builds the action node, which reports to the given result producer.
        /// </summary>
        public override BehaviourTreeNodeBase<AIContext> CreateSubTree(INodeResultProducer<AIContext> resultProducer)
        {
            AIActionNodeBase actionNode = CreateActionNode();
            actionNode.ResultProducer = resultProducer;
            return actionNode;
        }
    }
}
