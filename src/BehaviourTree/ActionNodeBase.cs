/*
 * Base for leaf action nodes: they have nothing to deactivate, report no need for activation, and
 * add one debug entry for themselves with no child entries below it.
 */
using Carbon.Core.Collections;

namespace Carbon.Simulation.BehaviourTree
{
    public abstract class ActionNodeBase<TContext> : BehaviourTreeNodeBase<TContext> where TContext : ContextBase
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected sealed override void OnDeactivate(TContext context)
        {
            
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool NeedActivation()
        {
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CollectDebugData(int depth, Collection<NodeDebugData> nodeDebugData)
        {
            // The entry is named by the runtime type, so each action subclass shows under its own
            // class name.
            nodeDebugData.Add(new NodeDebugData(GetType().Name, depth, mID));
        }
    }
}
