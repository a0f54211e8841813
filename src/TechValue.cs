/*
 * Exposes a TechValues holder that is created once with the object. ValuesAs casts this object
 * itself with as, so it returns null rather than throwing when TechValue is not a T.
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
    /// A researched tech: its tier and the types it brings.
    /// </summary>
    public sealed class TechValue : IValuesAs<TechAttributes>
    {
        public TechValues Values { get; } = new TechValues();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T ValuesAs<T>() where T : class
        {
            return this as T;
        }
    }
}
