/*
 * Keeps a spawned power-up open for pick-up. Entering adds the crate's collection trigger volumes
 * and tells the manager it opened. When a living entity enters that volume, it receives the
 * power-up's action, a pick-up event is posted and the location moves to the closed state. Exiting
 * removes the same volumes, reports the close and forgets the collector. The tick never changes
 * state itself, so leaving this state comes from the trigger handler or another ChangeState
 * caller.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Utils;
using Carbon.Simulation.Buff.Components;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed partial class OpenPowerUpInstanceState : PowerUpInstanceStateBase<OpenPowerUpInstanceState>
    {
        private Entity<Sim> mEntity;
        /// <summary>
        /// The last entity that entered the volume; it is part of the checksum and is cleared on
        /// exit and release.
        /// </summary>
        private Entity<Sim> mTriggeringEntity = Entity<Sim>.None;

        #region IReleasable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Release()
        {
            mEntity = Entity<Sim>.None;
            mTriggeringEntity = Entity<Sim>.None;
        }
        #endregion

        #region PowerUpState

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter(PowerUpInstanceStatePayload payload)
        {
            // Create trigger volume with attributes
            Entity<Sim> entity = payload.Instance.Version.PowerUpEntity;

            // The collection trigger is added before the manager is told the power-up is open.
            CreateTriggerVolumes(payload, entity);

            payload.PowerUpManagerComponent.OnPowerUpOpened(entity, payload.Instance);

            mEntity = entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpInstanceStatePayload payload)
        {
            Entity<Sim> entity = payload.Instance.Version.PowerUpEntity;

            // Make sure to remove trigger volume
            RemoveTriggerVolumes(payload, entity);
            // After a pick-up, this runs before ClosedPowerUpInstanceState.OnEnter, which also
            // reports the close to the manager.
            payload.PowerUpManagerComponent.OnPowerUpClosed(entity, payload.Instance);

            mTriggeringEntity = Entity<Sim>.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpInstanceStateTickResult OnTickState(Q64.Real deltaTime, PowerUpInstanceStatePayload payload)
        {
            // The whole deltaTime is handed back and no next state is named.
            Q64.Real remainingDeltaTime = deltaTime;
            bool shouldTransition = false;
            return new PowerUpInstanceStateTickResult(shouldTransition ? ClosedPowerUpInstanceState.Instance : null, remainingDeltaTime);
        }

        #endregion

        /// <summary>
        /// An entity in play that enters the power-up's collection trigger picks it up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TriggerVolumeContentsModifiedHandler(TriggerVolumeContentsModified ev, PowerUpInstanceStatePayload payload)
        {
            // Reacts only when the volume is the power-up's and the entering entity is in play.
            // The triggering entity is kept until exit or release.
            if (ev.TriggerVolumeEntity == payload.Instance.Version.PowerUpEntity
                && ev.TriggeringChange == TriggerVolumeContentsModified.TriggerVolumeChangeType.Entering
                && ev.TriggeringEntity.IsAlive)
            {
                mTriggeringEntity = ev.TriggeringEntity;
                OnTriggerVolumeTriggered(payload, mTriggeringEntity);
            }
        }

        /// <summary>
        /// The collector gets the power-up's action, the pick-up is told, and the power-up
        /// closes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnTriggerVolumeTriggered(PowerUpInstanceStatePayload payload, Entity<Sim> collector)
        {
            PowerUpInstance instance = payload.Instance;
            Entity<Sim> entity = instance.Version.PowerUpEntity;
            PowerUpActionAttributes action = instance.Version.ActionAttributes;

            // Counted before the event is posted and the action is run.
            instance.Version.PickedUpCount++;
            payload.EntityProcess.Post(PowerUpPickedUpEvent.GetEvent(entity, action, collector, instance.LocationName, Target<Sim>.Create(entity)));
            // A missing action or unresolved action reference passes null here; the pick-up is
            // still counted and announced.
            ActionHelper.TryExecuteAction(collector, Target<Sim>.Create(entity), action?.Action?.Resolved, payload.EntityProcess);

            // Exit posts the trigger volume removals before Closed's OnEnter posts the crate's
            // despawn.
            ChangeState(instance, ClosedPowerUpInstanceState.Instance, payload);
        }

        /// <summary>
        /// The crate's collection trigger becomes its trigger volumes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateTriggerVolumes(PowerUpInstanceStatePayload payload, Entity<Sim> entity)
        {
            TriggerVolumesAttributes collectionTrigger = GetCollectionTrigger(entity);
            // A crate without a collection trigger cannot be picked up.
            if (collectionTrigger == null)
            {
                return;
            }

            foreach (TriggerVolumeDescriptor volume in collectionTrigger.TriggerVolumes)
            {
                // One add event per descriptor, using its name, radius and height constraints.
                payload.EntityProcess.Post(AddTriggerVolumeEvent.GetEvent(entity, volume.Name, volume.Radius, volume.HeightConstraints, null, null, null, false));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveTriggerVolumes(PowerUpInstanceStatePayload payload, Entity<Sim> entity)
        {
            TriggerVolumesAttributes collectionTrigger = GetCollectionTrigger(entity);
            if (collectionTrigger == null)
            {
                return;
            }

            // Names come from the same blueprint lookup as in CreateTriggerVolumes, so each added
            // volume gets a matching removal.
            foreach (TriggerVolumeDescriptor volume in collectionTrigger.TriggerVolumes)
            {
                payload.EntityProcess.Post(RemoveTriggerVolumeEvent.GetEvent(entity, volume.Name));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TriggerVolumesAttributes GetCollectionTrigger(Entity<Sim> entity)
        {
            // Null when the entity has no initialization component, its blueprint has no
            // PowerUpAttributes, or the collection trigger does not resolve.
            EntityBlueprint blueprint = entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint;
            return blueprint?.FindElement<PowerUpAttributes>()?.CollectionTrigger?.Resolved;
        }
        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            unchecked
            {
                // The type-name hash plus the last triggering entity.
                return base.GetChecksum()
                    + mTriggeringEntity.GetChecksum()
                    ;
            }
        }
        #endregion
    }
}
