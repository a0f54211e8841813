/*
 * Holds the data a starting-actions trigger passes to its action: a context with an orientation,
 * and parameters naming the one entity concerned.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class StartingActionsActionTriggerContext : IActionTriggerContext, IOrientationActionContext
    {
        public Orientation2 Orientation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public struct StartingActionsActionTriggerParameters
    {
        /// <summary>
        /// Set only by the constructor, so it cannot change once the parameters are built.
        /// </summary>
        public readonly Entity<Sim> Entity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StartingActionsActionTriggerParameters(Entity<Sim> entity)
        {
            Entity = entity;
        }
    }
}
