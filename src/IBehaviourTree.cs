using Carbon.Core.Collections;
using Carbon.Simulation.BehaviourTree;

namespace Carbon.Simulation
{
    /// <summary>
    /// Lets a tree report node state for debug display.
    /// </summary>
    public interface IBehaviourTreeDebug
    {
        /// <summary>
        /// Fills the caller-supplied collection, so no new list is allocated per call.
        /// </summary>
        void CollectDebugData(Collection<NodeDebugData> nodeDebugData);
    }

    public interface IBehaviourTree<TContext> where TContext : ContextBase
    {
        INodeResultProducer<TContext> NodeResultProducer { get; }

        BehaviourTreeAttributes<TContext> Attributes { get; }

        /// <summary>
        /// The tree's priority when a member chooses between trees (its data's, 0 without).
        /// </summary>
        int Priority => (Attributes as AIBehaviourTreeAttributes)?.Priority ?? 0;

        /// <summary>
        /// Called when the tree stops running for the given context.
        /// </summary>
        void Deactivate(TContext context);
        /// <summary>
        /// Evaluates the tree once per tick for the given context.
        /// </summary>
        BehaviourTreeNodeResult Tick(TContext context);
        /// <summary>
        /// Starts the tree over from its root; a tree that keeps no state has nothing to do.
        /// </summary>
        void Restart()
        {
        }
    }
}
