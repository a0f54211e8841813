/*
 * Holds the entities of one owned type and visits each with a caller context. The loop reads Count
 * on each pass, so entities added during the visit are also seen.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    public sealed class OwnedTypeEntities
    {
        public readonly Collection<Entity<Sim>> Items = new Collection<Entity<Sim>>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, System.Action<TContext, Entity<Sim>> action)
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                action(context, Items[i]);
            }
        }
    }
}
