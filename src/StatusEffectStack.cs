using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The stacks of one status effect on an entity, as applied by one commander. Pooled: the pool
    /// makes stacks without attributes, StatusEffectHelper builds one when the pool has none.
    /// </summary>
    public sealed class StatusEffectStack
    {
        public StatusEffectAttributes Attributes;
        public Entity<Sim> SourceCommander;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatusEffectStack()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatusEffectStack(StatusEffectAttributes attributes, Entity<Sim> sourceCommander)
        {
            Attributes = attributes;
            SourceCommander = sourceCommander;
        }
    }
}
