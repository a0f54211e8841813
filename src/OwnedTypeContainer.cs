/*
 * Holds the owned types of one tag and owner, and visits them with a caller context. One overload
 * passes a tag and owner through to the action. The other passes each type's entity group, to meet
 * the container contract.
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

    /// <summary>
    /// The owned types of one tag and owner.
    /// </summary>
    public sealed class OwnedTypeContainer : IContainerType
    {
        public readonly Collection<OwnedType> Types = new Collection<OwnedType>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryAdd(OwnedType type)
        {
            // Returns whatever the collection's TryAdd reports, so a type that is refused is not
            // stored.
            return Types.TryAdd(type);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, int tag, int owner, System.Action<TContext, int, int, OwnedType> action)
        {
            for (int i = 0; i < Types.Count; ++i)
            {
                action(context, tag, owner, Types[i]);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, System.Action<TContext, OwnedTypeEntities> action)
        {
            for (int i = 0; i < Types.Count; ++i)
            {
                action(context, Types[i].Entities);
            }
        }
    }
}
