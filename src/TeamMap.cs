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

        /// <summary>
        /// The teams' influence maps, by behaviour tag, map type and team number.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<(string, InfluenceMapType, int), InfluenceMapBase> mInfluenceMaps = new System.Collections.Generic.Dictionary<(string, InfluenceMapType, int), InfluenceMapBase>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMap<T> GetSpecificInfluenceMapOfTeam<T>(string behaviourTag, InfluenceMapType influenceMapType, int team) where T : struct, System.IEquatable<T>
        {
            return mInfluenceMaps.TryGetValue((behaviourTag, influenceMapType, team), out InfluenceMapBase map) ? map as InfluenceMap<T> : null;
        }

        /// <summary>
        /// The entity that keeps a team's maps for a behaviour: the team entity, or the first of its
        /// children, that carries a team map (none: the empty handle).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetContainerForBehaviourTag(Entity<Sim> teamEntity, string behaviourTag)
        {
            if (teamEntity.HasComponent<TeamMap>())
            {
                return teamEntity;
            }
            foreach (Entity<Sim> child in teamEntity.Children)
            {
                if (child.HasComponent<TeamMap>())
                {
                    return child;
                }
            }
            return Entity<Sim>.None;
        }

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
