/*
 * Static queries over the spot maps of FogOfWarComponentBase, plus an AI lookup that gathers the
 * hostile entities a commander has spotted. The Target overloads unwrap TargetEntity and defer to
 * the Entity overloads, which read the entity's fog-of-war component directly.
 * GetAICommanderSpottedEntities walks the team map, keeps the hostile commanders the entity
 * tracker knows, and passes their tagged entities through the same spotted test.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class FogOfWarHelper
    {
        /// <summary>
        /// Seen means any recorded state other than Hidden, so a Revealed target counts as seen
        /// here but not as spotted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TargetIsSeenByCommander<TEntity, TFogOfWarComponent>(Target<TEntity> target, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return EntityIsSeenByCommander<TEntity, TFogOfWarComponent>(target.TargetEntity, commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TargetIsSpottedByCommander<TEntity, TFogOfWarComponent>(Target<TEntity> target, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return EntityIsSpottedByCommander<TEntity, TFogOfWarComponent>(target.TargetEntity, commander);
        }
        /// <summary>
        /// Get is used without a presence check, so the entity is expected to carry a
        /// TFogOfWarComponent; AddSpottedEntitiesWithTag checks HasComponent before it calls the
        /// spotted variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsSeenByCommander<TEntity, TFogOfWarComponent>(Entity<TEntity> entity, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return entity.Get<TFogOfWarComponent>().IsSeenByCommander(commander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsSpottedByCommander<TEntity, TFogOfWarComponent>(Entity<TEntity> entity, Entity<TEntity> commander)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return entity.Get<TFogOfWarComponent>().IsSpottedByCommander(commander);
        }
        /// <summary>
        /// Reads the component's abstract EntityIsMemorable, which each concrete fog-of-war
        /// component defines.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsMemorable<TEntity, TFogOfWarComponent>(Entity<TEntity> entity)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            return entity.Get<TFogOfWarComponent>().EntityIsMemorable;
        }
        /// <summary>
        /// Adds the enemies the AI commander has spotted: of each team's commanders hostile to
        /// it, the entities that the entity tracker tracks under one of the AI's infrastructure
        /// tags and that the commander spots through the fog of war, each once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetAICommanderSpottedEntities(Entity<Sim> commander, EntityTrackerReporter entityTrackerReporter,
            GlobalAIInfrastructureAttributes globalBuildAttributes, TeamMap teamMap, Collection<Entity<Sim>> spottedEntities)
        {
            // The caller's collection is appended to, not cleared, so entries already in it stay
            // and are not added again.
            foreach (var teamPair in teamMap)
            {
                // A team entry whose entity is invalid or has no Team component is skipped.
                Team<Sim> team = teamPair.Value.IsValid ? teamPair.Value.GetComponent<Team<Sim>>() : null;
                if (team == null)
                {
                    continue;
                }

                for (int i = 0; i < team.ActiveCommanders.Count; ++i)
                {
                    Entity<Sim> enemyCommander = team.ActiveCommanders[i];
                    // Hostility is tested first, so the tracker is looked up only for hostile
                    // commanders; a hostile commander the tracker has no entry for contributes
                    // nothing.
                    if (!CommanderRelationHelper.IsHostile(commander, enemyCommander)
                        || !entityTrackerReporter.EntityInfoCollection.TryGetValue(enemyCommander, out EntityTrackerInfoCollection trackerCollection))
                    {
                        continue;
                    }

                    // The nine tags are scanned in this fixed order, which is the order in which
                    // entities enter the result. An entity that carries several tags is added
                    // under the first one that matches.
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.HQTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.BarracksTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.FactoryTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.HangarTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.WorkerTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.InfantryTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.VehicleTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.AirTag, spottedEntities);
                    AddSpottedEntitiesWithTag(commander, trackerCollection, globalBuildAttributes.BuildingTag, spottedEntities);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddSpottedEntitiesWithTag(Entity<Sim> commander, EntityTrackerInfoCollection trackerCollection, Tag tag, Collection<Entity<Sim>> spottedEntities)
        {
            // A tag left unset in the attributes, or one the tracker holds no list for, adds
            // nothing.
            if (tag == null || !trackerCollection.TagTracker.TryGetValue(tag.TagID, out Collection<Entity<Sim>> taggedEntities))
            {
                return;
            }

            for (int i = 0; i < taggedEntities.Count; ++i)
            {
                Entity<Sim> entity = taggedEntities[i];
                // The cheap checks run before the Contains scan and the spot-map lookup, and
                // HasComponent guards the Get inside EntityIsSpottedByCommander.
                if (entity.IsAlive && entity.HasComponent<FogOfWarComponent>() && !spottedEntities.Contains(entity)
                    && EntityIsSpottedByCommander<Sim, FogOfWarComponent>(entity, commander))
                {
                    spottedEntities.Add(entity);
                }
            }
        }
    }
}
