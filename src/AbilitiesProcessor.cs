/*
 * Runs every entity's abilities through their state machines each simulation tick and keeps
 * ability collections in step with gameplay events. DoProcess visits each entity with an
 * AbilityCollectionComponent, re-resolves tech requirements when techs changed, then ticks each
 * ability's current state, chaining transitions while the ability has tick time left. Event
 * handlers record tech changes, autocast settings, order endings and casts, while add and remove
 * requests are queued and applied after the pass. Ability objects come from the component's static
 * pool, states from mAbilityStatePools and trigger contexts from this processor's pool, and each
 * goes back when its ability is shut down or its thread ends.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Delegates;
using Carbon.Core.Map;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Services arrive through the IUse&lt;T&gt; Bind calls, which must all happen before
    /// OnInitialize reads them; the IActionTriggerer side hands out and takes back the contexts
    /// each cast trigger action runs with.
    /// </summary>
    public sealed class AbilitiesProcessor : SimProcessorBase, IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters>, IUse<GameAttributes>, IUse<PoolConfigProvider>, IUse<RequirementValidator<Sim>>, IUse<RTSGameMap>, IUse<DebugDraw>, IUse<EntityProximityService>
    {
        private static readonly Name sModifiedTechLabel = "AbilitiesProcessor.ModifiedTech";
        private static readonly Name sAbilityStateLabel = "Ability.StateIsStale";
        private static readonly Name sAbilityInUseCastInputLabel = "Ability.InUseCastInput";
        private static readonly Name sAbilityMostRecentCastInputLabel = "Ability.sMostRecentCastInput";

        /// <summary>
        /// Set in OnInitialize and nulled in OnShutdown; every event this processor posts goes
        /// through it, so no handler may run outside that window.
        /// </summary>
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        /// <summary>
        /// The simulation's fixed tick length; each ability starts every tick with this much time
        /// to spend across its state transitions.
        /// </summary>
        private Real mDeltaTime;
        private RequirementValidator<Sim> mRequirementValidator;
        private RTSGameMap mGameMap;
        private DebugDraw mDebugDraw;
        private EntityProximityService mEntityProximityService;
        /// <summary>
        /// The services the abilities' cast actions run with, made once the processor is
        /// initialized.
        /// </summary>
        private ActionDependencies mActionDependencies;

        /// <summary>
        /// Techs whose change every entity with abilities re-checks during the current pass; when
        /// it is empty ProcessTechRequirements is skipped entirely.
        /// </summary>
        private readonly HashSet<TechAttributes> mModifiedTechForTick;
        /// <summary>
        /// The techs modified this tick by owner: another owner may change the same tech in the tick.
        /// </summary>
        private readonly HashSet<(Entity<Sim>, TechAttributes)> mModifiedOwnerTechForTick = new HashSet<(Entity<Sim>, TechAttributes)>();
        /// <summary>
        /// The techs modified while the pass runs (by an ability's own cast): every entity sees
        /// them on the next pass.
        /// </summary>
        private readonly HashSet<TechAttributes> mModifiedTechDuringPass = new HashSet<TechAttributes>();
        /// <summary>
        /// True only while DoProcess walks the entities, so OnTechModifiedEvent can tell a change
        /// made by a cast mid-pass from one made between passes.
        /// </summary>
        private bool mIsProcessingAbilities;
        /// <summary>
        /// The techs each tech owner (a commander) has completed, as the tech events report them.
        /// </summary>
        private readonly Dictionary<Entity<Sim>, HashSet<TechAttributes>> mCompletedTech;
        /// <summary>
        /// Reused list of one ability's required techs, cleared before each fill so one ability's
        /// requirements never carry into the next.
        /// </summary>
        private readonly Collection<TechAttributes> mTechScratchpad;

        /// <summary>
        /// Initial count and growth step handed to the trigger context pool.
        /// </summary>
        private const int kActionTriggerContextPoolSize = 2400;
        private const int kActionTriggerContextPoolGrowth = 10;
        /// <summary>
        /// Contexts reserved in CastAbility, one per enqueued trigger action, and released by
        /// ActionThreadTerminatedEventHandler when that action's thread ends.
        /// </summary>
        private readonly StackPool<AbilityActionTriggerContext> mActionTriggerContextPool;

        /// <summary>
        /// Reused one-entry list that carries each state change into a
        /// GroupAbilityStateTransitionEvent.
        /// </summary>
        private Collection<GroupAbilityStateTransitionEvent.AbilityStateTransition> mStateTransitions;

        private const int kAbilityFaceTargetsToResetCapacity = 100;
        /// <summary>
        /// Entities collected by ResetAbilityFaceTargetRequestEventHandler; DoProcess empties it
        /// after every pass.
        /// </summary>
        private readonly Collection<Entity<Sim>> mAbilityFaceTargetsToReset;

        /// <summary>
        /// Initial capacity of the request queue and also its limit:
        /// ProcessAbilityModificationRequests verifies that fewer than 100 requests are waiting, so
        /// 99 is the most one pass accepts.
        /// </summary>
        private const int kRequestsPerTick = 100;
        private readonly Collection<AbilityModificationRequest> mAbilityModificationRequests;

        /// <summary>
        /// Pools for the per-instance ability states, created in OnInitialize from the bound pool
        /// configuration and handed to states through every AbilityStatePayload.
        /// </summary>
        private PoolManager mAbilityStatePools;

        /// <summary>
        /// Built once from ProcessAbilities in the constructor; converting the method group inside
        /// DoProcess's loop would create a new delegate for every entity.
        /// </summary>
        private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessAbilitiesDelegate;

        private GameAttributes mGameAttributes;
        private PoolConfigProvider mPoolConfigProvider;

        /// <summary>
        /// Only allocates the collections and the trigger context pool; nothing else is usable
        /// until the services are bound and OnInitialize has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilitiesProcessor()
            : base(SimProfilerCategory.Abilities, nameof(AbilitiesProcessor))
        {
            mModifiedTechForTick = new HashSet<TechAttributes>();
            mCompletedTech = new Dictionary<Entity<Sim>, HashSet<TechAttributes>>();
            mTechScratchpad = new Collection<TechAttributes>();
            mActionTriggerContextPool = new StackPool<AbilityActionTriggerContext>(kActionTriggerContextPoolSize, kActionTriggerContextPoolGrowth);
            mStateTransitions = new Collection<GroupAbilityStateTransitionEvent.AbilityStateTransition>();
            mAbilityFaceTargetsToReset = new Collection<Entity<Sim>>(kAbilityFaceTargetsToResetCapacity);
            mAbilityModificationRequests = new Collection<AbilityModificationRequest>(kRequestsPerTick);
            mProcessAbilitiesDelegate = ProcessAbilities;
        }

        /// <summary>
        /// Stores the service as given; OnInitialize reads it, so binding must come first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        /// <summary>
        /// Clears the field only when the service being unbound is the one held, so unbinding an
        /// instance that was already replaced leaves the newer one in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            if (mGameAttributes == service)
            {
                mGameAttributes = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolConfigProvider>.Bind(PoolConfigProvider service)
        {
            mPoolConfigProvider = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolConfigProvider>.Unbind(PoolConfigProvider service)
        {
            if (mPoolConfigProvider == service)
            {
                mPoolConfigProvider = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service)
        {
            mRequirementValidator = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service)
        {
            if (mRequirementValidator == service)
            {
                mRequirementValidator = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mGameMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            if (mGameMap == service)
            {
                mGameMap = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProximityService>.Bind(EntityProximityService service)
        {
            mEntityProximityService = service;
        }

        /// <summary>
        /// Clears the field whatever instance is passed, unlike the other Unbind methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProximityService>.Unbind(EntityProximityService service)
        {
            mEntityProximityService = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<DebugDraw>.Bind(DebugDraw service)
        {
            mDebugDraw = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<DebugDraw>.Unbind(DebugDraw service)
        {
            if (mDebugDraw == service)
            {
                mDebugDraw = null;
            }
        }

        /// <summary>
        /// Precondition: the pool config provider, game attributes, requirement validator, game
        /// map, debug draw and proximity service are bound, since all are read here; entityProcess
        /// must also be a SimulationBase for the casts below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            // The tick length is read once; a later change to the settings is not seen by this
            // processor.
            mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;
            // Also creates the static Ability pool that AddAbilityInstance draws from, so it
            // precedes every handler that can add abilities.
            AbilityCollectionComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Cast, activated, cooldown and uninitialized states are pooled per instance; idle is
            // a static singleton, so it gets a static pool entry instead.
            mAbilityStatePools = new PoolManager(mPoolConfigProvider.PoolConfig);
            PoolConfigProvider.AddComponentPoolIfNeeded(mAbilityStatePools, typeof(UninitializedAbilityState));
            PoolConfigProvider.AddComponentPoolIfNeeded(mAbilityStatePools, typeof(CastAbilityState));
            PoolConfigProvider.AddComponentPoolIfNeeded(mAbilityStatePools, typeof(ActivatedAbilityState));
            PoolConfigProvider.AddComponentPoolIfNeeded(mAbilityStatePools, typeof(CooldownAbilityState));
            PoolConfigProvider.AddStaticPoolIfNeeded(mAbilityStatePools, typeof(IdleAbilityState));

            // Hands the validator to the shared helpers; OnShutdown undoes this with
            // AbilitySimHelpers.Shutdown.
            AbilitySimHelpers.Initialize(mRequirementValidator);
            // The targets an ability order issued by an action is given are found in the
            // commanders' target collections.
#pragma warning disable 618
            TargetFinderHelper.Initialize(mEntityProximityService, mProfiler);
#pragma warning restore 618

            var simulation = (SimulationBase)entityProcess;
            // Built once and shared by every payload this processor creates; it captures the
            // services as bound at this moment.
            mActionDependencies = new ActionDependencies(mGameAttributes, mDeltaTime, simulation.SimRNG, entityProcess, mGameMap,
                                                         mRequirementValidator, mProfiler, mDebugDraw, new DelegatePoolService());

            // Of the lifetime stages only Shutdown is acted on, and that is where all abilities
            // are torn down.
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            // Handlers are registered last, after every pool and service they use exists.
            entityProcess.AddHandler<TechModifiedEvent<Sim>>(OnTechModifiedEvent);
            entityProcess.AddHandler<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);
            entityProcess.AddHandler<CastAbilityEvent>(CastAbilityEventHandler);
            entityProcess.AddHandler<AbilityCollectionComponentAttachedEvent>(OnAbilityCollectionComponentAttached);
            entityProcess.AddHandler<ModifyAbilityCollectionRequestEvent>(ModifyAbilityCollectionRequestEventHandler);
            entityProcess.AddHandler<ResetAbilityFaceTargetRequestEvent>(ResetAbilityFaceTargetRequestEventHandler);
            entityProcess.AddHandler<SetAbilityAutocastStateEvent>(SetAbilityAutocastStateEventHandler);
            entityProcess.AddHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
        }

        /// <summary>
        /// Handlers are removed before the queues and pools are cleared, so no event can reach a
        /// half-torn-down processor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.RemoveHandler<TechModifiedEvent<Sim>>(OnTechModifiedEvent);
            entityProcess.RemoveHandler<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);
            entityProcess.RemoveHandler<CastAbilityEvent>(CastAbilityEventHandler);
            entityProcess.RemoveHandler<AbilityCollectionComponentAttachedEvent>(OnAbilityCollectionComponentAttached);
            entityProcess.RemoveHandler<ModifyAbilityCollectionRequestEvent>(ModifyAbilityCollectionRequestEventHandler);
            entityProcess.RemoveHandler<ResetAbilityFaceTargetRequestEvent>(ResetAbilityFaceTargetRequestEventHandler);
            entityProcess.RemoveHandler<SetAbilityAutocastStateEvent>(SetAbilityAutocastStateEventHandler);
            entityProcess.RemoveHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);

            // Pending requests and tech records are dropped without being applied.
            mAbilityModificationRequests.Clear();
            mAbilityFaceTargetsToReset.Clear();
            mModifiedTechForTick.Clear();
            mModifiedOwnerTechForTick.Clear();
            mModifiedTechDuringPass.Clear();
            mCompletedTech.Clear();
            // Disposes the static Ability pool before the component pool itself is shut down.
            AbilityCollectionComponent.ShutdownPooledComponentID();
            AbilitySimHelpers.Shutdown();
#pragma warning disable 618
            TargetFinderHelper.Shutdown();
#pragma warning restore 618
            mAbilityStatePools = null;
            mActionDependencies = null;
            mEntityProcess = null;
        }

        /// <summary>
        /// Order matters: the pass runs, then tech bookkeeping is rolled to the next tick, and
        /// queued collection changes are applied last, so an ability added by a request first ticks
        /// on the next pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Every entity with an ability collection ticks its abilities; others are not visited.
            mIsProcessingAbilities = true;
            // Each entity's abilities run to completion before the next entity's.
            foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query().HasAll<AbilityCollectionComponent>())
            {
                mProcessAbilitiesDelegate(entity, consistencyRecord);
            }
            mIsProcessingAbilities = false;

            // Face-target resets asked for during the tick are done with once it is over.
            mAbilityFaceTargetsToReset.Clear();

            // Techs changed between passes have now been seen by every entity and are dropped.
            // Example: a cast on the third of five entities completes tech T; T lands in
            // mModifiedTechDuringPass, entities four and five do not re-check it this pass, and
            // after the union below all five re-check it next pass.
            mModifiedTechForTick.Clear();
            // Resetting the per-owner set lets each owner report the same tech again next tick
            // without tripping the duplicate check.
            mModifiedOwnerTechForTick.Clear();
            // Those changed during the pass are seen by every entity on the next one.
            mModifiedTechForTick.UnionWith(mModifiedTechDuringPass);
            mModifiedTechDuringPass.Clear();

            ProcessAbilityModificationRequests();
        }

        /// <summary>
        /// Applies queued add and remove requests in arrival order and then empties the queue; a
        /// request for an entity without an ability collection is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAbilityModificationRequests()
        {
            // Fails verification once 100 or more requests are pending.
            Verify.True(mAbilityModificationRequests.Count < kRequestsPerTick, "A heavy burden in feedback overload,\nOr just spamming events...");

            for (int i = 0; i < mAbilityModificationRequests.Count; i++)
            {
                AbilityModificationRequest request = mAbilityModificationRequests[i];
                switch (request.Operation)
                {
                    case ModificationOperation.Add:
                        {
                            var abilityCollection = request.Entity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
                            if (!hasAbilityCollection)
                            {
                                break;
                            }

                            // Only a plain AbilityAttributes is checked against the collection
                            // here; a toggle request goes straight to AddAbility, whose own
                            // duplicate checks apply instead.
                            if (request.Ability is AbilityAttributes abilityAttributes && abilityCollection.Abilities.Contains(abilityAttributes))
                            {
                                CastLog.Warn("A very rare event has sprouted its head, an ability is being re-added to its owner after it has been cast, NOT REALISTIC.");
                            }
                            else
                            {
                                // Abilities added by request always persist through lifetime stage
                                // changes.
                                AddAbility(abilityCollection, request.Ability, true, request.Entity);
                            }

                            break;
                        }

                    case ModificationOperation.Remove:
                        {
                            request.Entity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
                            if (hasAbilityCollection)
                            {
                                RemoveAbility(request.Entity, request.Entity.GetComponent<AbilityCollectionComponent>(), request.Ability);
                            }

                            break;
                        }
                }
            }

            mAbilityModificationRequests.Clear(false);
        }

        /// <summary>
        /// Re-resolves TechRequirementsMet for each ability still marked dirty whose required techs
        /// include one changed this tick. Example: required [A, B], modified {B}, commander
        /// completed {A}: B matches, the scratchpad holds A and B, A is found but B is not, so the
        /// result is false and the dirty flag is cleared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTechRequirements(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // Callers guard with mModifiedTechForTick.Count > 0.
            Verify.False(mModifiedTechForTick.Count == 0, "This loop should not have gotten called if there is no work to do.");

            var abilityCollectionComponent = entity.GetComponent<AbilityCollectionComponent>(out var hasAbilities);
            if (!hasAbilities)
            {
                return;
            }

            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];

                // Abilities already resolved are not revisited; in this code only
                // AddAbilityInstance marks an ability dirty.
                if (!ability.TechRequirementsDirty)
                {
                    continue;
                }

                // Don't want to do all this work if none of the modified techs are components to this ability.
                bool stillNeedsResolution = false;
                // A null requirement list counts as empty; no modified tech can then match, so
                // such an ability stays dirty and its TechRequirementsMet is left as it was.
                Reference<TechAttributes>[] requiredTech = ability.Attributes.RequiredTech ?? System.Array.Empty<Reference<TechAttributes>>();
                foreach (var modifiedTech in mModifiedTechForTick)
                {
                    // Each Reference is cast to TechAttributes and compared with the modified
                    // tech.
                    var matchingTech = System.Array.Find(requiredTech, tech => (TechAttributes)tech == modifiedTech);
                    if (matchingTech != null)
                    {
                        stillNeedsResolution = true;
                        break;
                    }
                }

                if (!stillNeedsResolution)
                {
                    continue;
                }

                // The scratchpad is filled with the requirements, which must all be completed
                // techs of the caster's commander.
                mTechScratchpad.Clear();
                for (int j = 0; j < requiredTech.Length; ++j)
                {
                    mTechScratchpad.Add(requiredTech[j]);
                }

                // A commander that has had no tech events has no entry, completedTech stays null,
                // and every requirement then fails.
                mCompletedTech.TryGetValue(CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity), out HashSet<TechAttributes> completedTech);
                bool techRequirementsMet = true;
                for (int j = 0; j < mTechScratchpad.Count; ++j)
                {
                    // Folding with &= means one missing tech makes the whole result false.
                    techRequirementsMet &= completedTech != null && completedTech.Contains(mTechScratchpad[j]);
                }

                ability.TechRequirementsMet = techRequirementsMet;

                // Every ability reached through the toggle links gets the same result, so both
                // sides of a toggle agree on whether their techs are met.
                Ability disableToggleAbility = ability.ToggleToAbility;
                while (disableToggleAbility != null)
                {
                    disableToggleAbility.TechRequirementsMet = ability.TechRequirementsMet;
                    disableToggleAbility = disableToggleAbility.ToggleToAbility;
                }

                ability.TechRequirementsDirty = false;
            }
        }

        /// <summary>
        /// Spends the tick's time on each ability in turn: the current state is ticked, and when it
        /// names a different state the transition runs and ticking continues with whatever time the
        /// ability reports left. Example: delta 0.1 and a cooldown with 0.04 left; AdvanceStateTime
        /// leaves 0.06, the cooldown's OnTickState zeroes the remainder and returns the idle state,
        /// the transition runs, and the loop ends because 0 is not above zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAbilities(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var abilityCollectionComponent = entity.GetComponent<AbilityCollectionComponent>(out var hasAbilities);
            if (!hasAbilities)
            {
                return;
            }

            if (mModifiedTechForTick.Count > 0)
            {
                ProcessTechRequirements(entity, consistencyRecord);
            }

            for (int j = 0; j < abilityCollectionComponent.Abilities.Count; j++)
            {
                // Debug labels are refreshed per ability, so diagnostics name the entity and
                // ability being ticked.
                GameplayDebug.AbilitySourceName = entity.DebugLabel;
                Ability ability = abilityCollectionComponent.Abilities[j];

                // Each ability gets the full tick, however much the abilities before it used.
                Real processorTimeRemainingForTick = mDeltaTime;
                AbilityStateBase nextState = null;

                do
                {
                    GameplayDebug.AbilityName = $"{ability.Attributes.Name}({ability.CurrentState.GetType()})";
                    nextState = ability.CurrentState.TickState(entity, new AbilityStatePayload(ability, mEntityProcess, mGameAttributes, mAbilityStatePools, mActionDependencies), processorTimeRemainingForTick);
                    // Null or the same instance means the ability stays where it is for the rest
                    // of this tick.
                    if (nextState == null || ReferenceEquals(nextState, ability.CurrentState))
                    {
                        break;
                    }

                    TransitionStates(entity, ability, ability.CurrentState, nextState, new AbilityStatePayload(ability, mEntityProcess, mGameAttributes, mAbilityStatePools, mActionDependencies));
                    // The states record the unused time in the ability; that value, not the local
                    // budget, decides whether another tick follows.
                    processorTimeRemainingForTick = ability.ProcessorTimeRemainingForTick;
                }
                while (processorTimeRemainingForTick > Real.Zero);
            }
        }

        /// <summary>
        /// Order is required: the old state exits before CurrentState changes and the new state
        /// enters only after, because states verify in debug builds that CurrentState is themselves
        /// when they start or end their timing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransitionStates(Entity<Sim> entity, Ability ability, AbilityStateBase fromState, AbilityStateBase toState, AbilityStatePayload payload)
        {
            fromState.Exit(entity, payload);
            ability.CurrentState = toState;
            // The requested autocast setting takes effect at each transition; a change is told
            // to the caster's orders.
            bool autocastWasActive = ability.AutocastActive;
            // Example: AutocastNext was set true by an event while the ability was cooling down;
            // at this transition AutocastActive flips from false to true and the toggle event is
            // posted once.
            ability.AutocastActive = ability.AutocastNext;
            if (ability.AutocastActive != autocastWasActive)
            {
                mEntityProcess.Post(AbilityAutocastToggledEvent.GetEvent(entity, ability.Attributes, ability.AutocastActive));
            }

            toState.Enter(entity, payload);

            if (mStateTransitions != null)
            {
                // The list holds just this one transition each time an event is posted.
                mStateTransitions.Clear(true);
                mStateTransitions.Add(
                    new GroupAbilityStateTransitionEvent.AbilityStateTransition(
                        entity,
                        ability.Attributes,
                        fromState.GetType(),
                        toState.GetType(),
                        toState.Duration,
                        AbilityHelpers.GetFirstTarget(entity, ability)));

                // The from-state is still intact here; it is released only after the event has
                // been built from its type.
                mEntityProcess.Post(GroupAbilityStateTransitionEvent.GetEvent(mStateTransitions));
            }

            // A pooled state that has been left goes back to its pool.
            AbilityUtility.ReleaseState(mAbilityStatePools, fromState);
        }

        /// <summary>
        /// Matching the order ID means an ending order only clears input it placed; if a newer
        /// order has since replaced the input, that input is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
        {
            // An order that ends takes its cast input with it: a cast it asked for that has not
            // begun does not begin, and an ability cast and held lets go.
            if (ev.ToState != AbilityOrderStatus.Cancelled && ev.ToState != AbilityOrderStatus.Stopped)
            {
                return;
            }

            var abilityCollectionComponent = ev.CasterEntity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
            if (!hasAbilityCollection)
            {
                return;
            }

            // Find returns null for an ability the caster no longer has, which is skipped.
            Ability ability = abilityCollectionComponent.Abilities.Find(ev.Ability);
            if (ability != null && ability.InUseCastInput.AbilityOrderID == ev.AbilityOrderID)
            {
                ability.InUseCastInput.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Arriving twice at the same stage fails verification.
            Verify.AreNotEqual(ev.PreviousStage, ev.NewStage, $"Entities should never switch into the same lifetime stage, expecting no duplicate events; ev = {ev}");

            if (ev.NewStage == EntityLifetimeStage.Shutdown)
            {
                var abilityCollectionComponent = ev.UpdatedEntity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
                if (hasAbilityCollection)
                {
                    // Shutdown removes every ability, including those that persist through
                    // lifetime.
                    DeactivateAndRemoveAllAbilities(ev.UpdatedEntity, ev.UpdatedEntity.GetComponent<AbilityCollectionComponent>());
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAbilityCollectionComponentAttached(AbilityCollectionComponentAttachedEvent ev)
        {
            // A newly attached component comes from no stage (None) into the stage its element
            // activates at, and gets the abilities listed for that stage.
            var abilityCollectionComponent = ev.AttachedToEntity.GetComponent<AbilityCollectionComponent>();
            // Passing None as the previous stage makes UpdateAbilityCollectionForLifetimeStage
            // skip restoring persistent abilities.
            UpdateAbilityCollectionForLifetimeStage(ev.AttachedToEntity, abilityCollectionComponent, EntityLifetimeStage.None, abilityCollectionComponent.Attributes.ActivationStage);
        }

        /// <summary>
        /// Records a tech change both for the requirement pass and in the owner's completed set; a
        /// change made mid-pass waits in mModifiedTechDuringPass for the next pass. Example:
        /// Completed reported for T by commander C adds T to C's set; a later event for T without
        /// the Completed bit removes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTechModifiedEvent(TechModifiedEvent<Sim> ev)
        {
            // Each owner's tech is expected at most once per tick; the set would absorb a
            // duplicate anyway.
            Verify.False(!mModifiedOwnerTechForTick.Add((ev.TechOwner, ev.TechAttributes)), "Tech events are not intended to be doubled up");

            (mIsProcessingAbilities ? mModifiedTechDuringPass : mModifiedTechForTick).Add(ev.TechAttributes);

            // The owner's completed techs follow the state each event reports.
            if (!mCompletedTech.TryGetValue(ev.TechOwner, out HashSet<TechAttributes> completedTech))
            {
                completedTech = new HashSet<TechAttributes>();
                mCompletedTech.Add(ev.TechOwner, completedTech);
            }
            // TechState is tested as flags: any state carrying the Completed bit counts as
            // completed.
            if ((ev.CurrentTechState & TechState.Completed) != 0)
            {
                completedTech.Add(ev.TechAttributes);
            }
            else
            {
                completedTech.Remove(ev.TechAttributes);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActionThreadTerminatedEventHandler(ActionThreadTerminatedEvent ev)
        {
            // Only the threads of the cast's trigger actions carry a context from this
            // processor's pool; any other container is not the abilities' to release.
            AbilityActionTriggerContext abilityActionTriggerContext = ev.Thread?.ActionTriggerContext as AbilityActionTriggerContext;
            if (abilityActionTriggerContext == null || !mActionTriggerContextPool.IsReserved(abilityActionTriggerContext))
            {
                return;
            }

            // The context goes back to the pool once its thread is over, whatever the thread's
            // result.
            ActionTriggerer.Release(abilityActionTriggerContext);
        }

        /// <summary>
        /// Starts the cast's trigger actions for the named ability; the state machine is not
        /// stepped here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CastAbilityEventHandler(CastAbilityEvent ev)
        {
            var abilityCollectionComponent = ev.CasterEntity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
            if (!hasAbilityCollection)
            {
                // Provided as safety for order of events bugs... this requires investigation to determine why a CastAbilityEvent is being dispatched for an entity w/o Abilities.
                CastLog.Warn("CastAbility: Entity {0} does not have an AbilityCollectionComponent", ev.CasterEntity.DebugLabel);
                return;
            }

            // The indexer is used directly, so the ability must be present in the collection.
            Ability ability = abilityCollectionComponent.Abilities[ev.Ability.Attributes];
            CastAbility(ev.CasterEntity, ability);
        }

        /// <summary>
        /// Only queues the request; it is applied at the end of DoProcess, after the abilities have
        /// been ticked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ModifyAbilityCollectionRequestEventHandler(ModifyAbilityCollectionRequestEvent ev)
        {
            mAbilityModificationRequests.Add(new AbilityModificationRequest(ev.Entity, ev.Ability, ev.Operation));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetAbilityFaceTargetRequestEventHandler(ResetAbilityFaceTargetRequestEvent ev)
        {
            mAbilityFaceTargetsToReset.Add(ev.Entity);
        }

        /// <summary>
        /// Writes only AutocastNext, which takes effect at the ability's next state transition. A
        /// null ability applies the setting to every ability of the caster; an ability the caster
        /// lacks is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetAbilityAutocastStateEventHandler(SetAbilityAutocastStateEvent ev)
        {
            // A caster without an ability collection has nothing to set.
            var abilityCollection = ev.CasterEntity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
            if (!hasAbilityCollection)
            {
                return;
            }

            if (ev.Ability != null)
            {
                Ability ability = abilityCollection.Abilities.Find(ev.Ability);
                if (ability == null)
                {
                    return;
                }

                ability.AutocastNext = ev.AutocastActive;
            }
            else
            {
                for (int i = 0; i < abilityCollection.Abilities.Count; i++)
                {
                    abilityCollection.Abilities[i].AutocastNext = ev.AutocastActive;
                }
            }
        }

        /// <summary>
        /// Returns this typed as the interface, so the explicitly implemented Reserve and Release
        /// can be called from inside the class.
        /// </summary>
        private IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters> ActionTriggerer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get { return this; }
        }

        /// <summary>
        /// The parameters are not applied to the context here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        AbilityActionTriggerContext IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters>.Reserve(AbilityActionTriggerParameters parameters)
        {
            return mActionTriggerContextPool.Reserve();
        }

        /// <summary>
        /// Called from ActionThreadTerminatedEventHandler once a trigger action's thread ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters>.Release(AbilityActionTriggerContext actionTriggerContext)
        {
            mActionTriggerContextPool.Release(actionTriggerContext);
        }

        /// <summary>
        /// Replaces the ability's active triggers with one record per trigger that has an action
        /// provider, then enqueues each record's action on the caster with its own reserved
        /// context. Releasing first means a recast drops the previous cast's state containers
        /// instead of holding two sets; an ability with no triggers ends with none active and
        /// enqueues nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CastAbility(Entity<Sim> casterEntity, Ability ability)
        {
            AbilityAttributes abilityAttributes = ability.Attributes;

            ReleaseStatefulEventTriggers(ability);
            if (abilityAttributes.StatefulEventTriggers == null)
            {
                return;
            }

            for (int i = 0; i < abilityAttributes.StatefulEventTriggers.Count; ++i)
            {
                AbilityStatefulEventTrigger statefulEventTrigger = abilityAttributes.StatefulEventTriggers[i];
                ActionProviderBase actionProvider = statefulEventTrigger.ActionProvider;
                if (actionProvider == null)
                {
                    continue;
                }

                // Each trigger's action gets its own state container, kept with the trigger while
                // the cast's triggers stay active.
                ActionBase action = actionProvider.Action;
                ability.ActiveStatefulEventTriggers.Add(
                    new StatefulEventTriggerActionRecord<AbilityStatefulEventTrigger, AbilityTriggerEventID>(action, action.GetStateContainer(), statefulEventTrigger));
            }

            // The commander is looked up once and used both as the executing commander and in
            // every context's parameters.
            Entity<Sim> executingCommander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(casterEntity);
            for (int j = 0; j < ability.ActiveStatefulEventTriggers.Count; ++j)
            {
                var triggerActionRecord = ability.ActiveStatefulEventTriggers[j];
                // One action is enqueued on the caster's action collection per trigger, each
                // driving its own reserved context.
                AbilityActionTriggerContext actionTriggerContext = ActionTriggerer.Reserve(
                    new AbilityActionTriggerParameters(casterEntity, executingCommander, ability.InUseCastInput.Targets, abilityAttributes));
                // Each record's own state container goes with its action.
                mEntityProcess.Post(EnqueueActionEvent.GetEvent(triggerActionRecord.Action, casterEntity, executingCommander, casterEntity,
                    ActionCollectionCompletionEventType.RemoveComponent, AbilityHelpers.GetFirstTarget(casterEntity, ability), false,
                    triggerActionRecord.ActionStateContainer, null, actionTriggerContext));
            }
        }

        /// <summary>
        /// The ability's active triggers are dropped, their actions' state containers returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReleaseStatefulEventTriggers(Ability ability)
        {
            // On an ability with no active triggers this has no effect, so calling it again after
            // a shutdown changes nothing.
            for (int i = 0; i < ability.ActiveStatefulEventTriggers.Count; ++i)
            {
                var triggerActionRecord = ability.ActiveStatefulEventTriggers[i];
                triggerActionRecord.Action.ReleaseStateContainer(triggerActionRecord.ActionStateContainer);
            }
            ability.ActiveStatefulEventTriggers.Clear(false);
        }

        /// <summary>
        /// Example of a first attach from None: there are no non-persistent abilities to remove,
        /// the restore step is skipped, and the abilities listed for the activation stage are
        /// added. Moving into or out of Shutdown changes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAbilityCollectionForLifetimeStage(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent, EntityLifetimeStage fromStage, EntityLifetimeStage toStage)
        {
            // If we exited the final stage, clean up operations are assumed to have happened.
            if (fromStage == EntityLifetimeStage.Shutdown)
            {
                return;
            }

            // If the entity is being shut down, then also we have nothing to do here.
            if (toStage == EntityLifetimeStage.Shutdown)
            {
                return;
            }

            // Persistent abilities are kept, but their states exit here and are re-entered by
            // TryAddPreviousPersistentAbilities, so each stays in the same state object across the
            // change.
            DeactivateAndRemoveAllNonPersistentAbilities(casterEntity, abilityCollectionComponent);

            // The first attach (from None) only populates the component from its attributes;
            // later stages first restore the persistent abilities.
            if (fromStage != EntityLifetimeStage.None)
            {
                TryAddPreviousPersistentAbilities(casterEntity, abilityCollectionComponent, fromStage, toStage);
            }

            // The abilities listed for the stage entered are added, each persisting through later
            // stage changes as its entry says.
            if (abilityCollectionComponent.Attributes.TryGetAbilityForLifetimeStageEntryArray(toStage, out AbilityForLifetimeStageEntry[] abilityEntries))
            {
                for (int i = 0; i < abilityEntries.Length; ++i)
                {
                    AddAbility(abilityCollectionComponent, abilityEntries[i].Ability, abilityEntries[i].PersistThroughLifetime, casterEntity);
                }
            }
        }

        /// <summary>
        /// Adds nothing: it re-enters the current state of every persistent ability, the
        /// counterpart of the Exit done just before in
        /// DeactivateAndRemoveAllNonPersistentAbilities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TryAddPreviousPersistentAbilities(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent, EntityLifetimeStage fromStage, EntityLifetimeStage toStage)
        {
            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];
                
                if (ability.PersistThroughLifetime)
                {
                    var abilityState = ability.CurrentState;
                    abilityState.Enter(casterEntity, new AbilityStatePayload(ability, mEntityProcess, mGameAttributes, mAbilityStatePools, mActionDependencies));
                }
            }
        }

        /// <summary>
        /// Walks backwards because SwapRemoveAt moves the last ability into slot i; with four
        /// abilities and index 1 removed, the former index 3 lands in slot 1 after it was already
        /// visited, so nothing is skipped or seen twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeactivateAndRemoveAllNonPersistentAbilities(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent)
        {
            for (int i = abilityCollectionComponent.Abilities.Count - 1; i >= 0; --i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];

                if (ability.PersistThroughLifetime)
                {
                    // Clean up switch to neutral state.
                    var abilityState = ability.CurrentState;
                    abilityState.Exit(casterEntity, new AbilityStatePayload(ability, mEntityProcess, mGameAttributes, mAbilityStatePools, mActionDependencies));
                    continue;
                }

                // Non-persistent abilities are shut down before they leave the collection and go
                // back to the pool.
                ShutdownAbility(casterEntity, ability);

                abilityCollectionComponent.Abilities.SwapRemoveAt(i);
                AbilityCollectionComponent.ReleaseAbility(ability);
            }
        }

        /// <summary>
        /// Called on entity shutdown: every ability exits its state and is shut down before
        /// removal, walking backwards so removals do not disturb the indices still to visit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeactivateAndRemoveAllAbilities(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent)
        {
            for (int i = abilityCollectionComponent.Abilities.Count - 1; i >= 0; --i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];

                // Clean up switch to neutral state.
                var abilityState = ability.CurrentState;
                abilityState.Exit(casterEntity, new AbilityStatePayload(ability, mEntityProcess, mGameAttributes, mAbilityStatePools, mActionDependencies));

                ShutdownAbility(casterEntity, ability);

                // RemoveAbility runs ShutdownAbility again, which by now finds the idle singleton,
                // no cast action state and no triggers, so it does nothing more.
                RemoveAbility(casterEntity, abilityCollectionComponent, ability.Attributes);
            }
        }

        /// <summary>
        /// Puts the ability back to the idle singleton and gives back everything it holds; it does
        /// not call Exit, so callers exit the state first where that matters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutdownAbility(Entity<Sim> casterEntity, Ability ability)
        {
            var abilityState = ability.CurrentState;
            // The idle state is a shared singleton and is not released; any other state is
            // returned to its pool.
            if (!ReferenceEquals(abilityState, IdleAbilityState.Instance))
            {
                AbilityUtility.ReleaseState(mAbilityStatePools, abilityState);
                ability.CurrentState = IdleAbilityState.Instance;
            }

            if (ability.OnCastActionState != null)
            {
                // The cast action's thread ends with the ability; its state container goes back.
                ability.OnCastAction.ReleaseStateContainer(ability.OnCastActionState);
                ability.OnCastActionState = null;
                ability.OnCastAction = null;
            }

            ReleaseStatefulEventTriggers(ability);
        }

        /// <summary>
        /// Objects that are neither toggle nor plain ability attributes are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddAbility(AbilityCollectionComponent abilityCollectionComponent, AbilityObjectBase abilityObjectBase, bool persistThroughLifetime, Entity<Sim> abilityOwner)
        {
            var toggleAbilityAttrs = abilityObjectBase as ToggleAbilityAttributes;
            if (toggleAbilityAttrs != null)
            {
                AddToggleAbility(abilityCollectionComponent, toggleAbilityAttrs, persistThroughLifetime, abilityOwner);
            }
            else if (abilityObjectBase is AbilityAttributes abilityAttrs)
            {
                AddSingleAbility(abilityCollectionComponent, abilityAttrs, persistThroughLifetime, false, abilityOwner);
            }
        }

        /// <summary>
        /// Adds both sides of a toggle and links the initial ability to the secondary. The initial
        /// one goes through the duplicate check and may autocast on initialization; the secondary
        /// is added directly, with no autocast requested by the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddToggleAbility(AbilityCollectionComponent abilityCollectionComponent, ToggleAbilityAttributes toggleAbilityAttributes, bool persistThroughLifetime, Entity<Sim> abilityOwner)
        {
            AddSingleAbility(abilityCollectionComponent, toggleAbilityAttributes.InitialAbility,
                    persistThroughLifetime, DoesNonToggleAbilityAutocastOnInitialization(toggleAbilityAttributes.InitialAbility), abilityOwner);

            Ability targetAbility = AddAbilityInstance(abilityCollectionComponent, toggleAbilityAttributes.SecondaryAbility, persistThroughLifetime, false, abilityOwner);

            // Looked up rather than returned, since AddSingleAbility returns nothing; if the
            // initial ability was already present, the existing one is linked.
            Ability sourceAbility = abilityCollectionComponent.Abilities.Find(toggleAbilityAttributes.InitialAbility);
            sourceAbility.ToggleToAbility = targetAbility;
        }

        /// <summary>
        /// Duplicates are found by attributes reference; a repeat fails verification and adds
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSingleAbility(AbilityCollectionComponent abilityCollectionComponent, AbilityAttributes abilityAttributes, bool persistThroughLifetime, bool autocastOnceOnSpawn, Entity<Sim> abilityOwner)
        {
            // Check for duplicate addition
            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];
                if (ability.Attributes == abilityAttributes)
                {
                    Verify.True(false, "Abilities is being duplicated!");
                    return;
                }
            }

            AddAbilityInstance(abilityCollectionComponent, abilityAttributes, persistThroughLifetime, autocastOnceOnSpawn, abilityOwner);
        }

        /// <summary>
        /// Reserves a pooled ability, sets its starting state and flags, and adds it unless another
        /// ability already has the same attribute name, in which case verification fails and null
        /// is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Ability AddAbilityInstance(AbilityCollectionComponent abilityCollectionComponent, AbilityAttributes abilityAttributes, bool persistThroughLifetime, bool autocastOnceOnInit, Entity<Sim> abilityOwner)
        {
            Ability ability = AbilityCollectionComponent.ReserveAbility(abilityAttributes, persistThroughLifetime);
            // Marked dirty so the next tech change matching one of its requirements resolves
            // TechRequirementsMet.
            ability.TechRequirementsDirty = true;

            // Autocast starts on only when the attributes or the caller ask for it and the
            // requirements are already marked met.
            ability.AutocastActive = (DoesNonToggleAbilityAutocastOnInitialization(abilityAttributes) || autocastOnceOnInit) && ability.TechRequirementsMet;

            // Every new ability begins idle.
            ability.CurrentState = IdleAbilityState.Instance;

            if (ability.AutocastActive)
            {
                // An ability that starts autocasting is made persistent whatever the caller
                // passed.
                ability.PersistThroughLifetime = true;
            }

            // Compared by name, not reference, so two distinct attribute objects sharing a name
            // also count as duplicates.
            int abilitiesCount = 0;
            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                if (abilityCollectionComponent.Abilities[i].Attributes.Name == abilityAttributes.Name)
                {
                    ability.TechRequirementsDirty = true;

                    ++abilitiesCount;
                }
            }

            if (abilitiesCount != 0)
            {
                Verify.True(false, "Ability attribute name is duplicated in another ability.");
                return null;
            }

            // The ability is in the collection before it is announced.
            abilityCollectionComponent.Abilities.Add(ability);

            mEntityProcess.Post(AbilityCreatedEvent.GetEvent(abilityOwner, abilityAttributes));

            return ability;
        }

        /// <summary>
        /// Example: flags with AutocastEnabledOnSpawn among others give true; without that bit,
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DoesNonToggleAbilityAutocastOnInitialization(AbilityAttributes abilityAttributes)
        {
            return (abilityAttributes.AutocastFlags & AbilityAutocastFlags.AutocastEnabledOnSpawn) != 0;
        }

        /// <summary>
        /// Toggle attributes remove both sides; anything else is matched as AbilityAttributes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAbility(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, AbilityObjectBase abilityObject)
        {
            var toggleAbility = abilityObject as ToggleAbilityAttributes;
            if (toggleAbility != null)
            {
                RemoveToggleAbility(entity, abilityCollectionComponent, toggleAbility);
            }
            else
            {
                var ability = abilityObject as AbilityAttributes;
                RemoveSingleAbility(entity, abilityCollectionComponent, ability);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveToggleAbility(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, ToggleAbilityAttributes toggleAbilityAttributes)
        {
            // Remove toggle off ability
            Ability abilityTarget = abilityCollectionComponent.Abilities.Find(toggleAbilityAttributes.SecondaryAbility);
            if (abilityTarget != null)
            {
                RemoveAbilityInstance(entity, abilityCollectionComponent, abilityTarget);
            }
            else
            {
                Verify.True(false, "Should not be able to deactivate an ability we don't have");
            }

            // Clear out toggle links
            Ability abilitySource = abilityCollectionComponent.Abilities.Find(toggleAbilityAttributes.InitialAbility);
            // Clearing the link before the source is removed stops RemoveAbilityInstance from
            // following it to the secondary, which has already been released.
            if (abilitySource != null)
            {
                abilitySource.ToggleToAbility = null;
            }

            // Toggle-off should cause the OnRemove action for Source to be triggered also.
            RemoveSingleAbility(entity, abilityCollectionComponent, toggleAbilityAttributes.InitialAbility);
        }

        /// <summary>
        /// Removes the first ability whose attributes match by reference; if none does, nothing
        /// happens.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveSingleAbility(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, AbilityAttributes abilityAttributes)
        {
            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                if (abilityCollectionComponent.Abilities[i].Attributes == abilityAttributes)
                {
                    Ability ability = abilityCollectionComponent.Abilities[i];
                    RemoveAbilityInstance(entity, abilityCollectionComponent, ability);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the ability and, through the toggle links, each ability it toggles to; each is
        /// announced, shut down, dropped from the collection and returned to the pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAbilityInstance(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, Ability ability)
        {
            L.Assert(GameplayDebug.Ability("Remove ability", ability.Attributes));

            // The removal is announced first, so the caster's orders for the ability stop before
            // it goes.
            mEntityProcess.Post(AbilityRemovedEvent.GetEvent(entity, ability.Attributes));

            if (ability.ToggleToAbility != null)
            {
                // The recursion follows the chain, so linked abilities are removed before this
                // one.
                RemoveAbilityInstance(entity, abilityCollectionComponent, ability.ToggleToAbility);
            }

            ShutdownAbility(entity, ability);

            // Removed last, and returned to the ability pool.
            abilityCollectionComponent.Abilities.Remove(ability);
            AbilityCollectionComponent.ReleaseAbility(ability);
        }

        /// <summary>
        /// One queued collection change, held until ProcessAbilityModificationRequests applies it
        /// after the pass.
        /// </summary>
        private struct AbilityModificationRequest
        {
            public readonly Entity<Sim> Entity;
            public readonly AbilityObjectBase Ability;
            public readonly ModificationOperation Operation;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public AbilityModificationRequest(Entity<Sim> entity, AbilityObjectBase ability, ModificationOperation operation)
            {
                Entity = entity;
                Ability = ability;
                Operation = operation;
            }
        }
    }
}
