using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
	/// Special case map for multiple of the same <c>TeamAttributes</c> as a key.
	/// </summary>
	public sealed class TeamMap : SortedCollection<TeamAttributes, Entity<Sim>>
    {
        private const int kCapacity = 8;

        public Entity<Sim> this[TeamAttributes teamAttributes]
        {
            [Image]
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The read lock is held across the index lookup and the element read so both see
                // the same collection state.
                SortedCollectionReadLock();

                // The value at IndexOfKey is returned directly; a missing key is not checked here.
                int startingIndex = IndexOfKey(teamAttributes);
                Entity<Sim> target = GetValueAtIndex(startingIndex);

                SortedCollectionReadUnlock();

                return target;
            }
        }
    }
}
