/*
 * Drives each entity's mode. Mode-change requests and an entity leaving its Completed lifetime
 * stage both go through TransitionStates, which posts an exit event for the old mode, stores the
 * new one, runs its on-enter action, posts an enter event and records the transition. Handlers are
 * added in OnInitialize and removed in OnShutdown. Each tick, DoProcess visits every entity with a
 * mode component, adds one step of time to its elapsed time and runs transitions toward the mode
 * GetNextMode picks. Exit and enter events are posted only for modes listed in the entity's
 * attributes.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation
{
    public sealed class EntityModeProcessor : SimProcessorBase, IUse<IFrameController>
    {
        /// <summary>
        /// Each transition made through TransitionStates is appended here; the collection is
        /// reserved in the constructor and released in OnShutdown.
        /// </summary>
        private readonly Collection<EntityModeTransition> mEntityModeTransitions;
        /// <summary>
        /// Stored in OnInitialize so that the event handlers, which receive only the event, can run
        /// transitions on the same process.
        /// </summary>
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        /// <summary>
        /// Fixed step length of one over the simulation's tick rate, set when the frame controller
        /// is bound. For example, 20 ticks per second gives 1/20 of a unit per tick.
        /// </summary>
        private Real mDeltaTime;
        /// <summary>
        /// Built once in the constructor, so each tick's query reuses one delegate instead of
        /// converting the method group again.
        /// </summary>
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessEntityModeDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);
            mEntityProcess = entityProcess;
            // Both handlers run transitions through mEntityProcess, which is set just above.
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.AddHandler<ModifyEntityModeRequestEvent>(ModifyEntityModeRequestEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnShutdown(entityProcess);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.RemoveHandler<ModifyEntityModeRequestEvent>(ModifyEntityModeRequestEventHandler);
            mEntityModeTransitions.EnsureAndRelease();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only an entity leaving the Completed (active) stage is handled. Moving it to
            // NotAssigned makes its current mode raise its exit event.
            if (ev.PreviousStage != EntityLifetimeStage.Completed)
                return;

            Entity<Sim> entity = ev.UpdatedEntity;
            if (entity.TryGetComponent(out EntityModeComponent component))
                TransitionStates(entity, component.EntityMode, EntityMode.NotAssigned);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ModifyEntityModeRequestEventHandler(ModifyEntityModeRequestEvent ev)
        {
            Entity<Sim> entity = ev.Entity;

            // An entity without a mode component ignores the request.
            if (entity.TryGetComponent(out EntityModeComponent component) == false)
                return;

            // Requesting the mode the entity is already in does nothing, since TransitionStates
            // returns early.
            TransitionStates(entity, component.EntityMode, ev.ModeToEnter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // ProcessEntityMode runs once for each entity that holds an EntityModeComponent.
            entityProcess.EntitySystem.Query().HasAll<EntityModeComponent>().Do(mProcessEntityModeDelegate, entityProcess, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessEntityMode(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            EntityModeComponent entityMode = entity.GetComponent<EntityModeComponent>();
            EntityModeAttributes attributes = entityMode.Attributes;
            // Entities whose component has no attributes are skipped, so their elapsed time does
            // not advance.
            if (attributes == null)
                return;

            // With 20 ticks per second, a component at 0.5 becomes 0.55 here, before the iteration
            // count is taken.
            Real entityModeElapsedTime = entityMode.ElapsedTimeInMode + mDeltaTime;

            // The count comes from CarbonMath.GetGuidedIterationsCount with Real.One as the step,
            // and the call may change the elapsed time through ref; whatever value it leaves is
            // written back after the loop.
            int iterations = CarbonMath.GetGuidedIterationsCount(ref entityModeElapsedTime, Real.One);
            for (int i = 0; i < iterations; ++i)
            {
                EntityMode previousEntityMode = entityMode.EntityMode;
                EntityMode nextEntityMode = GetNextMode(entity);
                TransitionStates(entity, previousEntityMode, nextEntityMode);
            }

            entityMode.ElapsedTimeInMode = entityModeElapsedTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransitionStates(Entity<Sim> entity, EntityMode from, EntityMode to)
        {
            // A same-mode transition is dropped before any event, action or record, so the mode's
            // elapsed time is not reset.
            if (from == to)
                return;

            // Exit must run before the mode is overwritten, because it looks up attributes for the
            // mode still stored on the component; it also resets the elapsed time to zero.
            Exit(entity, mEntityProcess);

            EntityModeComponent entityMode = entity.GetComponent<EntityModeComponent>();
            entityMode.EntityMode = to;

            // Only modes that EntityModeInitializer stored an action for run one; the action runs
            // after the new mode is set and before the entered event is posted.
            if (entityMode.OnEnterActionRecordCollection.TryGetValue(to, out StatelessEventTriggerActionRecord actionRecord) == true)
            {
                ActionHelper.TryExecuteAction(entity, actionRecord.Action.ActionProvider, mEntityProcess);
            }

            Enter(entity, mEntityProcess);
            // The record keeps both modes, so an entity leaving the Completed stage is logged as a
            // move from its mode to NotAssigned.
            mEntityModeTransitions.Add(new EntityModeTransition(entity, from, to));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EntityMode GetNextMode(Entity<Sim> entity)
        {
            EntityModeComponent entityModeComponent = entity.GetComponent<EntityModeComponent>();
            return entityModeComponent.EntityMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            EntityMode entityMode = entity.GetComponent<EntityModeComponent>().EntityMode;
            // Enter reads the mode after TransitionStates has stored it, so the entered event
            // belongs to the new mode.
            ModeAttributes modeAttributes = TryGetModeAttributesForMode(entity, entityMode);

            // A mode missing from the entity's attributes posts no entered event.
            if (modeAttributes != null)
                entityProcess.Post(OnEntityModeEnteredEvent.GetEvent(entity));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Exit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            EntityModeComponent entityMode = entity.GetComponent<EntityModeComponent>();

            ModeAttributes modeAttributes = TryGetModeAttributesForMode(entity, entityMode.EntityMode);
            if (modeAttributes != null)
                entityProcess.Post(OnEntityModeExitedEvent.GetEvent(entity));

            // Zeroing here starts the next mode's clock from nothing.
            entityMode.ElapsedTimeInMode = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real TickState(Entity<Sim> entity, Real deltaTime, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            EntityModeComponent entityMode = entity.GetComponent<EntityModeComponent>();
            EntityMode currentEntityMode = entityMode.EntityMode;
            Real elapsedTimeInMode = entityMode.ElapsedTimeInMode;

            ModeAttributes currentModeAttributes = TryGetModeAttributesForMode(entity, currentEntityMode);
            return currentModeAttributes != null ? elapsedTimeInMode + deltaTime : elapsedTimeInMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ModeAttributes TryGetModeAttributesForMode(Entity<Sim> entity, EntityMode entityMode)
        {
            // Only the modes listed in the entity's mode attributes have attributes. Every other
            // value yields null, and callers treat null as "no events".
            EntityModeCollection modes = entity.GetComponent<EntityModeComponent>().Attributes?.EntityModeCollection;
            return modes != null && modes.TryGetValue(entityMode, out ModeAttributes modeAttributes) ? modeAttributes : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityModeProcessor() : base()
        {
            mEntityModeTransitions = Collection<EntityModeTransition>.Reserve();
            mProcessEntityModeDelegate = ProcessEntityMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Bind(IFrameController service)
        {
            // Until Bind runs, mDeltaTime holds its default value, and Unbind below leaves it as
            // set.
            mDeltaTime = Real.One / service.TicksPerSecond;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Unbind(IFrameController service)
        {
        }
    }


    /// <summary>
    /// One mode change of one entity, as recorded by TransitionStates.
    /// </summary>
    public struct EntityModeTransition
    {
        public readonly Entity<Sim> Entity;
        public readonly EntityMode From;
        public readonly EntityMode To;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityModeTransition(Entity<Sim> entity, EntityMode from, EntityMode to)
        {
            Entity = entity;
            From = from;
            To = to;
        }
    }

    /// <summary>
    /// Pooled external event carrying a batch of mode transitions.
    /// </summary>
    public sealed class GroupEntityModeTransitionEvent : ExternalEvent<GroupEntityModeTransitionEvent>
    {
        public readonly Collection<EntityModeTransition> EntityModeTransitions;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static GroupEntityModeTransitionEvent()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Releasing the pooled event also releases its transition collection.
            EntityModeTransitions.EnsureAndRelease();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GroupEntityModeTransitionEvent Clone()
        {
            // The copy is built through GetEvent from a deep clone of this event's transitions.
            return GetEvent(EntityModeTransitions.DeepClone());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GroupEntityModeTransitionEvent GetEvent(Collection<EntityModeTransition> entityModeStateTransitions)
        {
            GroupEntityModeTransitionEvent newEvent = Reserve();
            // The given transitions are added to the event's own collection; the caller's
            // collection is not stored on the event.
            newEvent.EntityModeTransitions.EnsureAndAddRange(entityModeStateTransitions);
            return newEvent;
        }
    }
}
