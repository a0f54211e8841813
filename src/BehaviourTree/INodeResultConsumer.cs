/*
 * Receives behaviour tree node results one call at a time, each with its context, tree and node
 * ID, and has a separate Flush call.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.BehaviourTree
{
    public interface INodeResultConsumer<TContext>
        where TContext : ContextBase
    {
        void ConsumeNodeResult(TContext context, BehaviourTree<TContext> behaviourTree, ID<IBehaviourTreeNodeID> nodeID, BehaviourTreeNodeResult nodeResult);
        void Flush();
    }
}
