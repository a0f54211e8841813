/*
 * Lets INodeResultConsumer instances register and unregister, and accepts node results with a
 * context, node ID and result; the consumer's matching call also carries the tree, which
 * ProduceNodeResult does not take.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.BehaviourTree
{
    public interface INodeResultProducer<TContext>
        where TContext : ContextBase
    {
        void RegisterConsumer(INodeResultConsumer<TContext> consumer);
        void UnregisterConsumer(INodeResultConsumer<TContext> consumer);
        void ProduceNodeResult(TContext context, ID<IBehaviourTreeNodeID> nodeID, BehaviourTreeNodeResult result);
    }
}
