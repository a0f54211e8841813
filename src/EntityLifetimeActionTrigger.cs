/*
 * Holds the data an entity-lifetime action trigger hands to its action: a context carrying an
 * orientation, and parameters naming the entity concerned.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class EntityLifetimeActionTriggerContext : IActionTriggerContext, IOrientationActionContext
    {
        public Orientation2 Orientation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public struct EntityLifetimeActionTriggerParameters
    {
        /// <summary>
        /// Set only by the constructor, so it cannot change once the parameters are built.
        /// </summary>
        public readonly Entity<Sim> Entity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityLifetimeActionTriggerParameters(Entity<Sim> entity)
        {
            Entity = entity;
        }
    }
}
