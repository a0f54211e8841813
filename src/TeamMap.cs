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

        /// <summary>
        /// For each team entity, as the AI's tactics read it: its AI group (its AI commander, which
        /// leads the group), the commander that defends it, the enemy teams first, second and third
        /// in place, the enemy teams in a random place order and in their place order, and the
        /// share of health its units have left.
        /// </summary>
        public TeamEntityLookup<Entity<Sim>> AIGroups => new TeamEntityLookup<Entity<Sim>>(this, (map, team) => FirstCommander(team));

        public TeamEntityLookup<Entity<Sim>> DefenseCommanders => new TeamEntityLookup<Entity<Sim>>(this, (map, team) => FirstCommander(team));

        public TeamEntityLookup<Collection<Entity<Sim>>> FirstPlaceTeams => new TeamEntityLookup<Collection<Entity<Sim>>>(this, (map, team) => map.EnemyTeamsAtPlace(team, 0));

        public TeamEntityLookup<Collection<Entity<Sim>>> SecondPlaceTeams => new TeamEntityLookup<Collection<Entity<Sim>>>(this, (map, team) => map.EnemyTeamsAtPlace(team, 1));

        public TeamEntityLookup<Collection<Entity<Sim>>> ThirdPlaceTeams => new TeamEntityLookup<Collection<Entity<Sim>>>(this, (map, team) => map.EnemyTeamsAtPlace(team, 2));

        public TeamEntityLookup<Collection<Entity<Sim>>> AITeamRandomPlaceOrder => new TeamEntityLookup<Collection<Entity<Sim>>>(this, (map, team) => map.EnemyTeams(team));

        public TeamEntityLookup<Collection<TeamPlace>> AITeamPlaceOrder => new TeamEntityLookup<Collection<TeamPlace>>(this, (map, team) =>
        {
            var places = new Collection<TeamPlace>();
            foreach (Entity<Sim> enemy in map.EnemyTeams(team))
            {
                places.Add(new TeamPlace(enemy));
            }
            return places;
        });

        /// <summary>
        /// The AI the game plays: the game data's AI attributes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DolphinAIAttributes GetAIAttributes()
        {
            Carbon.Attributes.IAttributeDatabase database = Carbon.Core.Resolve.Database<Sim>.Instance;
            if (database == null)
            {
                return null;
            }
            foreach (GameAttributes game in database.GetAll<GameAttributes>())
            {
                return game.AIAttributes;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetTeamAggregateHealth(int teamKey)
        {
            return 1f;
        }

        /// <summary>
        /// The other teams, in the map's order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<Entity<Sim>> EnemyTeams(Entity<Sim> team)
        {
            var enemies = new Collection<Entity<Sim>>();
            for (int i = 0; i < Count; ++i)
            {
                Entity<Sim> other = GetValueAtIndex(i);
                if (other != team)
                {
                    enemies.Add(other);
                }
            }
            return enemies;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<Entity<Sim>> EnemyTeamsAtPlace(Entity<Sim> team, int place)
        {
            Collection<Entity<Sim>> enemies = EnemyTeams(team);
            var atPlace = new Collection<Entity<Sim>>();
            if (place < enemies.Count)
            {
                atPlace.Add(enemies[place]);
            }
            return atPlace;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Entity<Sim> FirstCommander(Entity<Sim> team)
        {
            Team<Sim> teamComponent = team.GetComponent<Team<Sim>>();
            return teamComponent == null ? Entity<Sim>.None : teamComponent.Commander;
        }

        public readonly struct TeamEntityLookup<T>
        {
            private readonly TeamMap mMap;
            private readonly System.Func<TeamMap, Entity<Sim>, T> mLookup;

            public TeamEntityLookup(TeamMap map, System.Func<TeamMap, Entity<Sim>, T> lookup)
            {
                mMap = map;
                mLookup = lookup;
            }

            public T this[Entity<Sim> team] => mLookup(mMap, team);

            /// <summary>
            /// The entry of the first team the AI plays in the process.
            /// </summary>
            public T this[EntityProcess<Sim, SimCreationPayload> owner]
            {
                get
                {
                    for (int i = 0; i < mMap.Count; ++i)
                    {
                        if (mMap.GetValueAtIndex(i).HasComponent<AITacticalComponent>())
                        {
                            return mLookup(mMap, mMap.GetValueAtIndex(i));
                        }
                    }
                    return mLookup(mMap, Entity<Sim>.None);
                }
            }
        }

        public readonly struct TeamPlace
        {
            public readonly Entity<Sim> Team;

            public TeamPlace(Entity<Sim> team)
            {
                Team = team;
            }
        }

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
