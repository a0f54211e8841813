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
    /// and refreshes the hull around the members.
    /// </summary>
    public sealed class ActivationGroupProcessor : SimProcessorBase
    {
        private static readonly Name sEntityCountLabel = new Name( "EntityCount" );

        [MethodImpl( MethodImplOptions.NoInlining )]
        public ActivationGroupProcessor()
            : base( SimProfilerCategory.ActivationGroups, nameof( ActivationGroupProcessor ) )
        {
            mProcessActivationGroupDelegate = ProcessActivationGroup;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            // Runs after the processors that destroy entities (its place in the simulation's
            // processor list), so this frame's dead members are pruned this frame. The group
            // components ActivationGroupHelper reserves live as long as the process.
            ActivationGroupComponent.InitializePooledComponentID( entityProcess.EntitySystem, entityProcess.ComponentPools );
            ActivationGroupOwnershipComponent.InitializePooledComponentID( entityProcess.EntitySystem, entityProcess.ComponentPools );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            ActivationGroupComponent.ShutdownPooledComponentID();
            ActivationGroupOwnershipComponent.ShutdownPooledComponentID();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
        {
            foreach ( var entity in entityProcess.EntitySystem.Query().HasAll<ActivationGroupComponent>() )
            {
                mProcessActivationGroupDelegate( entity, consistencyRecord, entityProcess );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ProcessActivationGroup( Entity<Sim> entity, IConsistencyRecord consistencyRecord, EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            var activationGroupComponent = entity.GetComponent<ActivationGroupComponent>();

            // First, get rid of entities which died since the last frame (without this step we might make a new action group from the survivors without
            // updating their group metadata, which would re-include the dead entity in the new group).
            //
            bool changed = CleanDeadEntities( activationGroupComponent, entityProcess.EntitySystem );

            if ( changed )
            {
                CleanEmptyOrSingleGroups( entity, activationGroupComponent, entityProcess );
            }

            ActivationGroupHelper.UpdatePointCloud( entity, ref mPointCloudScratchpad );

            ActivationGroupHelper.UpdateBoundingVolume( entity, mPointCloudScratchpad );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private bool CleanDeadEntities( ActivationGroupComponent activationGroupComponent, EntitySystem<Sim> entitySystem )
        {
            bool changed = false;

            var entities = activationGroupComponent.Entities;
            for ( int i = 0; i < entities.Count; ++i )
            {
                var entityValue = entities[ i ];

                if ( !entitySystem.Contains( entityValue ) )
                {
                    // i-- revisits this index, because the unordered removal moves the last
                    // element into it.
                    entities.RemoveAtSwap( i-- );
                    changed = true;
                }
            }

            return changed;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CleanEmptyOrSingleGroups( Entity<Sim> entity, ActivationGroupComponent activationGroupComponent, EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            if ( activationGroupComponent.Entities.Count <= 1 )
            {
                // Either the group has no survivors (and thus needs to be destroyed), or it doesn't quality to be a group (a group of 1 is pointless).
                // Groups have no commander to take a group over, so the group disappears: its
                // survivor leaves it, and the group entity goes with this frame's despawns.
                //
                var survivors = activationGroupComponent.Entities;
                for ( int i = 0; i < survivors.Count; ++i )
                {
                    survivors[ i ].RemoveComponent<ActivationGroupOwnershipComponent>();
                }

                entityProcess.Post( TriggerEntityDespawnEvent.GetEvent( entity ) );
            }
        }

        private Carbon.Core.Algorithms.ConvexHullScratchpad mConvexHullScratchpad;
        private Collection<Vector2> mPointCloudScratchpad;

        private readonly Action<Entity<Sim>, IConsistencyRecord, EntityProcess<Sim, SimCreationPayload>> mProcessActivationGroupDelegate;
    }
}
