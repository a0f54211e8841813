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
    /// The owned type containers of one kind.
    /// </summary>
    public sealed class GenericOwnedTypeContainer
    {
        public readonly Collection<OwnedTypeContainer> Containers = new Collection<OwnedTypeContainer>();

        /// <summary>
        /// Runs the action on each container of the type until it returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEachType<TType>(Entity<Sim> context, System.Func<Entity<Sim>, TType, bool> action) where TType : class
        {
            for (int i = 0; i < Containers.Count; ++i)
            {
                if (Containers[i] is TType type && action(context, type))
                {
                    return;
                }
            }
        }
    }
}
