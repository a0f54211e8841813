/*
 * Drives pushes over time. A DisplaceEntityEvent starts one through DisplacementHelpers, and each
 * tick moves every displaced entity one step and advances its elapsed time. The push stops once
 * the elapsed time reaches its duration, or when the entity enters the Shutdown lifetime stage.
 * The tick length is fixed at initialization from the simulation's ticks per second, and every
 * step also writes the push's elapsed time and step vector into the consistency record.
 */
namespace Carbon.Simulation
{
    using Carbon.Simulation.Data;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Processes;
    using Carbon.Core.Physics;
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Numerics;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Services;
    using Carbon.Core.Events;

    public class DisplacementMovementProcessor : SimProcessorBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DisplacementMovementProcessor()
        {
            // Stored once so that DoProcess reuses one delegate instead of allocating one for each
            // entity.
            mProcessDisplacementDelegate = ProcessDisplacement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.AddHandler<DisplaceEntityEvent>(DisplaceEntityEventHandler);
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster = entityProcess;
            // Seconds per tick; at 20 ticks per second this is 0.05.
            mDeltaTime = Real.One / ((Sim.Simulation)entityProcess).TicksPerSecond;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<DisplaceEntityEvent>(DisplaceEntityEventHandler);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisplaceEntityEventHandler(DisplaceEntityEvent ev)
        {
            var entity = ev.DisplacedEntity;
            var length = ev.DisplacementVector.Length;

            // The event carries the whole displacement and a speed: the push lasts length / speed
            // seconds and moves speed * step along the vector each tick.
            if(!entity.IsAlive || ev.DisplacementSpeed <= Real.Zero || length <= Real.Zero)
            {
                return;
            }

            // Example at 0.05 s per tick: a vector of length 10 at speed 5 lasts 10 / 5 = 2
            // seconds, and each step is the vector times 5 * 0.05 / 10 = 0.025, which is 0.25
            // along it, so 40 steps cover the full 10.
            DisplacementHelpers.StartDisplacementForEntity
            (
                entity,
                length / ev.DisplacementSpeed,
                ev.DisplacementVector * (ev.DisplacementSpeed * mDeltaTime / length),
                GetCommander(entity),
                ev.EventTriggers,
                mEventBroadcaster
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            var entity = ev.UpdatedEntity;

            // Only the Shutdown stage ends a push. Other lifetime stages leave it running.
            if(ev.NewStage != EntityLifetimeStage.Shutdown || !entity.IsAlive)
            {
                return;
            }

            var displacement = entity.GetComponent<DisplacementComponent>();

            if(null == displacement)
            {
                return;
            }

            // Stopping here fires OnDisplacementEnd with the push's creator, just as a time-out
            // does.
            DisplacementHelpers.StopDisplacementForEntity
            (
                entity,
                displacement,
                displacement.Creator,
                mEventBroadcaster
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            foreach(var entity in entityProcess.EntitySystem.Query().HasAll<DisplacementComponent>())
            {
                mProcessDisplacementDelegate(entity, consistencyRecord);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessDisplacement(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var displacement = entity.GetComponent<DisplacementComponent>();

            if(null == displacement || !entity.IsAlive)
            {
                return;
            }

            // Recorded before the stop check, so the last tick of a push is recorded too; only the
            // raw fixed-point bits above the lowest 16 are kept, truncated to int.
            consistencyRecord.AddElement(sDiplacementElapsedTimeLabel, (int)(displacement.ElapsedTime.RawValue >> 16));
            // The raw bits of X and Y are combined with XOR into a single recorded value.
            consistencyRecord.AddElement(sDiplacementVectorLabel, (int)((displacement.DisplacementPerTick.X.RawValue ^ displacement.DisplacementPerTick.Y.RawValue) >> 16));

            // With 0.05 s per tick and a 2 s duration, ignoring fixed-point rounding, the 41st
            // tick finds 2.0 elapsed and stops the push after 40 steps.
            if(displacement.ElapsedTime >= displacement.MaxDuration)
            {
                DisplacementHelpers.StopDisplacementForEntity
                (
                    entity,
                    displacement,
                    displacement.Creator,
                    mEventBroadcaster
                );
            }
            else
            {
                // This version has no force events: the step moves the position, and the
                // position change is posted after the move.
                var position = entity.GetComponent<PositionComponent>();

                // Time advances even when the entity has no position to move.
                displacement.ElapsedTime += mDeltaTime;

                if(null == position)
                {
                    return;
                }

                // The previous position is saved before the move so that both ends of the step
                // stay available.
                position.PreviousPosition3 = position.Position3;
                position.Position2 += displacement.DisplacementPerTick;

                // Posted after the move, with the new 3D position.
                mEventBroadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(entity, position.Position3));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Entity<Sim> GetCommander(Entity<Sim> entity)
        {
            // An entity without commander ownership gets Entity<Sim>.None as the push's creator.
            return entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : Entity<Sim>.None;
        }

        static DisplacementMovementProcessor()
        {
            // The labels are created once and shared by every instance for the consistency record
            // entries.
            sDiplacementElapsedTimeLabel = new Name("displacement_elapsed_time");

            sDiplacementVectorLabel = new Name("displacement_vector");
        }

        private static readonly Name sDiplacementElapsedTimeLabel;

        private static readonly Name sDiplacementVectorLabel;

        private Real mDeltaTime;

        private IEventBroadcaster mEventBroadcaster = null;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessDisplacementDelegate;
    }
}
