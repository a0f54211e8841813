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
        /// Wraps these attributes in a tree node that reports to the given result producer.
        /// </summary>
        public override BehaviourTreeNodeBase<AIContext> CreateSubTree(INodeResultProducer<AIContext> resultProducer)
        {
            return new BehaviourTreeNode<AIContext>(this, resultProducer);
        }
    }
}
