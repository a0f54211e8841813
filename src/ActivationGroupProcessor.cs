using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.PubSub;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.RAM;
using Carbon.Core.Services;
using Carbon.Core.SharedMemory;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Each frame it prunes dead members from activation groups, dissolves groups of one or zero,
    /// refreshes the hull and bounds, and drops the map binding when the group leaves the map.
    /// </summary>
    public sealed class ActivationGroupProcessor : SimProcessorBase
    {
        private static readonly Name sEntityCountLabel = new Name( "EntityCount" );

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            entityProcess.AddDependency<ActionProcessor>();    // To ensure that entity destruction happens earlier.
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
        {
            Assert.False( entityProcess.IsShutdown );

            var entityManager = entityProcess.EntityManager;

            entityManager.ApplyToEntities( ActivationGroupComponent.TypeId, Implementation.Entities.Never, mProcessActivationGroupDelegate, consistencyRecord, entityManager );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ProcessActivationGroup( Entity<Sim> entity, IConsistencyRecord consistencyRecord, EntitySystem<Sim> entitySystem )
        {
            var activationGroupComponent = ActivationGroupComponent.Get( entity );

            // First, get rid of entities which died since the last frame (without this step we might make a new action group from the survivors without
            // updating their group metadata, which would re-include the dead entity in the new group).
            //
            bool changed = CleanDeadEntities( activationGroupComponent, consistencyRecord );

            if ( changed )
            {
                CleanEmptyOrSingleGroups( entity, activationGroupComponent, entitySystem );
            }

            ActivationGroupHelper.UpdatePointCloud( entity, ref mPointCloudScratchpad, true );

            ActivationGroupHelper.UpdateBoundingVolume( entity );

            var mapPos = entity.Components.Get<Core.Geometry.Transform>().Position.XZ;

            // mapPos.Y is the world Z coordinate, taken from Position.XZ. Leaving the map bounds
            // reverts the group to world coordinates.
            if ( activationGroupComponent.MapCoordinates.Map != null && (activationGroupComponent.MapCoordinates.Map.MinBounds.X > mapPos.X
                                                                      || activationGroupComponent.MapCoordinates.Map.MaxBounds.X < mapPos.X
                                                                      || activationGroupComponent.MapCoordinates.Map.MinBounds.Z > mapPos.Y
                                                                      || activationGroupComponent.MapCoordinates.Map.MaxBounds.Z < mapPos.Y ) )
            {
                activationGroupComponent.MapCoordinates = new MapCoordinates { Location = MapLocation.World, Map = null, Priority = MapCoordinates.DefaultPriority };
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private bool CleanDeadEntities( ActivationGroupComponent activationGroupComponent, IConsistencyRecord consistencyRecord )
        {
            bool changed = false;

            var entities = activationGroupComponent.GroupEntities;
            for ( int i = 0; i < entities.Count; ++i )
            {
                var entityValue = entities[ i ];

                if ( !consistencyRecord.Contains( entityValue ) )
                {
                    // i-- revisits this index, because the unordered removal moves the last
                    // element into it.
                    entities.RemoveUnordered( i-- );
                    changed = true;
                }
            }

            return changed;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CleanEmptyOrSingleGroups( Entity<Sim> entity, ActivationGroupComponent activationGroupComponent, EntitySystem<Sim> entitySystem )
        {
            if ( activationGroupComponent.GroupEntities.Count > 1 )
            {
                // With two or more members, the first member is expected to be the one with
                // minimum Z position.
                Assert.AreEqual( activationGroupComponent.MinZPositionEntity.Id, activationGroupComponent.GroupEntities[ 0 ].Id );
            }
            else
            {
                // Either the group has no survivors (and thus needs to be destroyed), or it doesn't quality to be a group (a group of 1 is pointless).
                // Move back to skirmish mode with a single commander.
                //
                var commander = entity.Components.Get<ActivationGroupCommanderComponent>().Commander;

                // With no commander the group simply disappears. Otherwise exactly one survivor
                // remains and takes over the group.
                if ( !commander.HasValue )
                {
                    entity.Destroy();
                    return;   // No sense updating what won't exist next frame.
                }

                Assert.AreEqual( activationGroupComponent.GroupEntities.Count, 1 );

                // Get data from commander
                //
                entitySystem.TryGetEntity( activationGroupComponent.GroupEntities[ 0 ], out var commanderEntity );

                Assert.True( commanderEntity.Components.Contains<ActivationGroupOwnershipComponent>() );
                Assert.AreEqual( commanderEntity.Components.Get<ActivationGroupOwnershipComponent>().GroupEntity.Id, entity.Id );

                // Move activation group component data to commander
                //
                commanderEntity.Components.Remove<ActivationGroupOwnershipComponent>();   // New component will replace it.

                // The component is copied because a pooled component cannot be moved between
                // entities. The new owner becomes its own commander.
                commanderEntity.Components.Add( ActivationGroupComponent.Reserve( activationGroupComponent ) );   // Can't re-add to the same entity, so create a copy for transfer.
                commanderEntity.Components.Get<ActivationGroupComponent>().CommanderEntity = Entity<Sim>.Invalid;

                // Clean up deprecated components
                //
                entity.Components.Remove<ActivationGroupPriorityComponent>();
                entity.Components.Remove<ActivationGroupComponent>();   // Existing component is returned to pool.
                entity.Components.Remove<ActivationGroupCommanderComponent>();
                commander.Value.Components.Remove<ActivationGroupCommanderComponent>();
            }
        }
        
        private Carbon.Core.Algorithms.ConvexHullScratchpad mConvexHullScratchpad;
        private Collection<Vector2> mPointCloudScratchpad;

        private readonly Action<Entity<Sim>, IConsistencyRecord, EntitySystem<Sim>> mProcessActivationGroupDelegate;
    }
}
