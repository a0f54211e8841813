/*
 * Wraps a private set of integer ids and answers whether a given id is in it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A set of entity ids.
    /// </summary>
    public sealed class EntityIdSet
    {
        private readonly HashSet<int> mIds = new HashSet<int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsValid(int id)
        {
            // Membership is the whole test: an id counts as valid only if it is in the set, so
            // while the set is empty every id is invalid.
            return mIds.Contains(id);
        }
    }
}
