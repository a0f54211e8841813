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

    /// <summary>
    /// Moves each displaced entity by its fixed step every tick until the time limit is reached. It
    /// also starts pushes from events and ends them when an entity retires.
    /// </summary>
    public class DisplacementMovementProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Broadcaster.AddHandler(new EventHandlerDescriptor<DisplaceEntityEvent>(this.DisplaceEntityEventHandler));
            entityProcess.Broadcaster.AddHandler(new EventHandlerDescriptor<EntityLifetimeStageEvent<Sim>>(this.EntityLifetimeStageEventHandler));
            mEventBroadcaster = entityProcess.Broadcaster;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Broadcaster.RemoveHandler(new EventHandlerDescriptor<DisplaceEntityEvent>(this.DisplaceEntityEventHandler));
            entityProcess.Broadcaster.RemoveHandler(new EventHandlerDescriptor<EntityLifetimeStageEvent<Sim>>(this.EntityLifetimeStageEventHandler));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisplaceEntityEventHandler(DisplaceEntityEvent ev)
        {
            DisplacementHelpers.StartDisplacementForEntity
            (
                ev.DisplaceEntity,
                ev.MaxDuration,
                ev.DisplacementPerTick,
                ev.Commander,
                ev.Accessory,
                ev.EventTriggers,
                mDisplacementStatusActionProvider,
                mEventBroadcaster
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            var entity = ev.Entity;

            // Only the Retiring stage ends a push. Other lifetime stages leave it running.
            if(ev.LifetimeStage != EntityLifetimeStage.Retiring)
            {
                return;
            }

            var displacement = entity.GetComponent(DisplacementComponent.ComponentID) as DisplacementComponent;

            if(null == displacement)
            {
                return;
            }

            DisplacementHelpers.StopDisplacementForEntity
            (
                entity,
                displacement,
                displacement.Creator,
                displacement.Accessory,
                mDisplacementStatusActionProvider,
                mEventBroadcaster
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            D.Assert(entityProcess.IsMultiThreaded);

            var entityTraverser = entityProcess.CreateEntityTraverser(consistencyRecord);

            entityTraverser.ForEachRelevantEntity
            (
                DisplacementComponent.ComponentID,
                entityTraverser.ParallelForEachHelper(mProcessDisplacementDelegate)
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessDisplacement(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var sim = entity.SimContext;

            var displacement = entity.GetComponent(DisplacementComponent.ComponentID) as DisplacementComponent;

            if(null == displacement)
            {
                return;
            }

            // Elapsed time and step are added to the consistency record before any change, so
            // desyncs show the state at tick start.
            sim.AppendConsistencyReportSignature(consistencyRecord, sDiplacementElapsedTimeLabel, displacement.ElapsedTime);
            sim.AppendConsistencyReportSignature(consistencyRecord, sDiplacementVectorLabel, displacement.DisplacementPerTick);

            // The check runs before the increment, so a push with MaxDuration 0.5 and frame delta
            // 0.1 moves on 5 ticks and stops on the 6th.
            if(displacement.ElapsedTime >= displacement.MaxDuration)
            {
                DisplacementHelpers.StopDisplacementForEntity
                (
                    entity,
                    displacement,
                    displacement.Creator,
                    displacement.Accessory,
                    mDisplacementStatusActionProvider,
                    mEventBroadcaster
                );
            }
            else
            {
                // The "before" event is captured before the position changes. The impulse is built
                // from the position before the move as well.
                var oldEvent = PositionChangedEvent.GetEvent(entity, true);
                var impulsePosition = entity.Components.Transform2D.Position2D;

                displacement.ElapsedTime += mDeltaTime;
                entity.Components.Transform2D.Position2D += displacement.DisplacementPerTick;

                var newEvent = PositionChangedEvent.GetEvent(entity, true);

                // Events are added to the consistency record in the same order they are broadcast.
                consistencyRecord.AppendSignature(oldEvent);
                mEventBroadcaster.BroadcastEvent(oldEvent);

                var impulse = new Impulse(impulsePosition.X, impulsePosition.Y, entity.Components.Transform3D.Position.Z, displacement.DisplacementPerTick.X, displacement.DisplacementPerTick.Y, Real.Zero);

                AddForceEvent.BroadcastEvent(entity, impulse, mEventBroadcaster);

                consistencyRecord.AppendSignature(newEvent);
                mEventBroadcaster.BroadcastEvent(newEvent);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            ActionProviderBase buffingProvider;
            // If the lookup fails, the provider stays null, and starting or stopping a push would
            // then call into a null provider.
            service.TryGetActionProvider(new Name("DisplacementApplyBuff"), out buffingProvider);
            mDisplacementStatusActionProvider = buffingProvider;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            // Reads its own private field by reflection, which yields the same reference that Bind
            // stored.
            var actionProvider = GetType().GetField("mDisplacementStatusActionProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this) as ActionProviderBase;
            service.ReleaseActionProviderReference("DisplacementApplyBuff", actionProvider);
        }

        static DisplacementMovementProcessor()
        {
            sDiplacementElapsedTimeLabel = new Name("displacement_elapsed_time");

            sDiplacementVectorLabel = new Name("displacement_vector");
        }

        private static readonly Name sDiplacementElapsedTimeLabel;

        private static readonly Name sDiplacementVectorLabel;

        /// <summary>
        /// The push advances by a fixed simulation step, never by wall-clock time.
        /// </summary>
        private readonly Real mDeltaTime = Constants.kSimFrameDeltaTime;

        private ActionProviderBase mDisplacementStatusActionProvider = null;

        private IEventBroadcaster mEventBroadcaster = null;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessDisplacementDelegate;
    }
}
