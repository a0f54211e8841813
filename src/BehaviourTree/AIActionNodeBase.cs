using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// Base of the AI's action nodes (attack, follow, move, execute an ability or a sub-tree), each
    /// built by its AIActionNodeAttributesBase.
    /// </summary>
    public abstract class AIActionNodeBase : ActionNodeBase<AIContext>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected AIActionNodeBase()
        {
        }

        /// <summary>
        /// Each node keeps its own typed attributes; the base only needs to know it was built from
        /// one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected AIActionNodeBase(AIActionNodeAttributesBase attributes)
        {
        }
    }
}
