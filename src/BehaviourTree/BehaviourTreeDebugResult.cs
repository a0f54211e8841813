/*
 * Bundles one behaviour tree node outcome with the entity, the tree and the node ID it belongs to,
 * as a plain value with public fields.
 */
using Carbon.Core;
using Carbon.Core.Entities;

namespace Carbon.Simulation.BehaviourTree
{
    public struct BehaviourTreeDebugResult
    {
        public Entity<Sim>               Entity;
        public IBehaviourTreeDebug       BehaviourTree;
        public ID<IBehaviourTreeNodeID>  NodeID;
        public BehaviourTreeNodeResult   NodeResult;
    }
}
