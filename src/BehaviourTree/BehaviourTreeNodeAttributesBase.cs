/*
 * Base for attribute objects that each build a behaviour tree subtree for one context type, wired
 * to the result producer passed in.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.BehaviourTree
{
    public abstract class BehaviourTreeNodeAttributesBase<TContext> : Carbon.Attributes.ObjectBase
        where TContext : ContextBase
    {
        public abstract BehaviourTreeNodeBase<TContext> CreateSubTree(INodeResultProducer<TContext> resultProducer);
    }
}
