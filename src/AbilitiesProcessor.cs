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
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Drives every entity's ability state machine each fixed step. It also applies queued add and
    /// remove requests, tech changes, autocast settings and cast triggers.
    /// </summary>
    public sealed class AbilitiesProcessor : SimProcessorBase, IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters>, IUse<GameAttributes>, IUse<PoolConfigProvider>
    {
        private static readonly Name sModifiedTechLabel = "AbilitiesProcessor.ModifiedTech";
        private static readonly Name sAbilityStateLabel = "Ability.StateIsStale";
        private static readonly Name sAbilityInUseCastInputLabel = "Ability.InUseCastInput";
        private static readonly Name sAbilityMostRecentCastInputLabel = "Ability.sMostRecentCastInput";

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private Real mDeltaTime;
        private SimRequirementValidator mRequirementValidator;

        /// <summary>
        /// Techs modified since the last tick; it is cleared after all entities are processed, so
        /// each change is seen for exactly one tick.
        /// </summary>
        private readonly HashSet<TechAttributes> mModifiedTechForTick;
        /// <summary>
        /// Reused across abilities to avoid allocating during the tick.
        /// </summary>
        private readonly Collection<TechAttributes> mTechScratchpad;

        private const int kActionTriggerContextPoolSize = 2400;
        private const int kActionTriggerContextPoolGrowth = 10;
        private readonly StackPool<AbilityActionTriggerContext> mActionTriggerContextPool;

        private Collection<GroupAbilityStateTransitionEvent.AbilityStateTransition> mStateTransitions;

        private const int kAbilityFaceTargetsToResetCapacity = 100;
        private readonly Collection<Entity<Sim>> mAbilityFaceTargetsToReset;

        /// <summary>
        /// Soft limit: going over it only trips a Verify, and the requests are still processed.
        /// </summary>
        private const int kRequestsPerTick = 100;
        private readonly Collection<AbilityModificationRequest> mAbilityModificationRequests;

        private PoolManager mAbilityStatePools;

        private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessTechRequirementsDelegate;
        private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessAbilitiesDelegate;

        private GameAttributes mGameAttributes;
        private PoolConfigProvider mPoolConfigProvider;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            // Only clears the binding if the service being unbound is the one currently held.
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
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            mDeltaTime = entityProcess.DeltaTime;

            // Cooldown states are pooled per instance; idle is a static singleton, so it gets a
            // static pool entry instead.
            PoolConfigProvider.AddComponentPoolIfNeeded(mAbilityStatePools, typeof(CooldownAbilityState));
            PoolConfigProvider.AddStaticPoolIfNeeded(mAbilityStatePools, typeof(IdleAbilityState));

            // Only the Finalize stage is subscribed, and that is where all abilities are torn
            // down.
            EventBroadcaster.Connect<EntityLifetimeStageEvent<Sim>>(nameof(EntityLifetimeStageEvent<Sim>.Stage), EntityLifetimeStage.Finalize, EntityLifetimeStageEventHandler);
            EventBroadcaster.Connect<TechModifiedEvent<Sim>>(TechTreeProcessor.sTechModifiedEventLabel, EventTarget.World, OnTechModifiedEvent);
            EventBroadcaster.Connect<ActionThreadTerminatedEvent>(ActionThreadTerminatedEvent.ChannelId, EventTarget.World, ActionThreadTerminatedEventHandler);
            EventBroadcaster.Connect<CastAbilityEvent>(CastAbilityEvent.ChannelId, EventTarget.World, CastAbilityEventHandler);
            // This filter accepts only events whose process entity matches the event's entity.
            EventBroadcaster.Connect<AbilityCollectionComponentAttachedEvent>(nameof(AbilityCollectionComponentAttachedEvent.EntityId), (aEntityProcess, entity) => aEntityProcess.EntityId == entity.Id, OnAbilityCollectionComponentAttached);
            EventBroadcaster.Connect<ModifyAbilityCollectionRequestEvent>(ModifyAbilityCollectionRequestEvent.ChannelId, EventTarget.World, ModifyAbilityCollectionRequestEventHandler);
            EventBroadcaster.Connect<ResetAbilityFaceTargetRequestEvent>(ResetAbilityFaceTargetRequestEvent.ChannelId, EventTarget.World, ResetAbilityFaceTargetRequestEventHandler);
            EventBroadcaster.Connect<SetAbilityAutocastStateEvent>(SetAbilityAutocastStateEvent.ChannelId, EventTarget.World, SetAbilityAutocastStateEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The loop assumes the first abilityCount entities in Entities are those that have the
            // component; other entities return early inside.
            int abilityCount = GetEntityComponentCount<AbilityCollectionComponent>();
            var entities = mEntityProcess.Entities;
            for (int i = 0; i < abilityCount; ++i)
            {
                ProcessAbilities(entities.ElementAt(i), consistencyRecord);
            }

            // Cleared only after every entity has had a chance to re-evaluate its tech
            // requirements for this tick.
            mModifiedTechForTick.Clear();

            // Add and remove requests are applied after ticking, so abilities are never added or
            // removed while the loop is iterating them.
            ProcessAbilityModificationRequests();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAbilityModificationRequests()
        {
            // The limit here is strict (Count must be less than the limit), so exactly
            // kRequestsPerTick requests trips the check.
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

                            // An ability that is already present is logged and skipped, not added
                            // twice. A toggle attribute cannot match this pattern and is always
                            // sent to AddAbility.
                            if (request.Ability is AbilityAttributes abilityAttributes && abilityCollection.Abilities.Contains(abilityAttributes))
                            {
                                CastLog.Warn("A very rare event has sprouted its head, an ability is being re-added to its owner after it has been cast, NOT REALISTIC.");
                            }
                            else
                            {
                                // Added abilities always persist through lifetime changes.
                                AddAbility(abilityCollection, request.Ability, true, request.Entity);
                            }

                            break;
                        }

                    case ModificationOperation.Remove:
                        {
                            request.Entity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
                            if (hasAbilityCollection)
                            {
                                // Fetches the component a second time instead of reusing the out
                                // result above.
                                RemoveAbility(request.Entity, request.Entity.GetComponent<AbilityCollectionComponent>(), request.Ability);
                            }

                            break;
                        }
                }
            }

            // Cleared without releasing; the request structs hold no pooled objects.
            mAbilityModificationRequests.Clear(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTechRequirements(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // The caller only calls this when mModifiedTechForTick is non-empty.
            Verify.False(mModifiedTechForTick.Count == 0, "This loop should not have gotten called if there is no work to do.");

            var abilityCollectionComponent = entity.GetComponent<AbilityCollectionComponent>(out var hasAbilities);
            if (!hasAbilities)
            {
                return;
            }

            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];

                // Only abilities that have been marked dirty get re-evaluated; clean ones keep
                // their cached TechRequirementsMet.
                if (!ability.TechRequirementsDirty)
                {
                    continue;
                }

                // Don't want to do all this work if none of the modified techs are components to this ability.
                bool stillNeedsResolution = false;
                // Skips the full validation unless at least one modified tech appears in this
                // ability's requirement list.
                foreach (var modifiedTech in mModifiedTechForTick)
                {
                    var matchingTech = mRequirementValidator.GetTechAttribute(ability.Attributes.RequiredTechList, modifiedTech.TaxonomyKeyName);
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

                // The scratchpad is filled with the requirements followed by the entity's techs,
                // but IsSatisfied below does not receive it.
                mTechScratchpad.Clear();
                for (int j = 0; j < ability.Attributes.RequiredTechList.Count; ++j)
                {
                    mTechScratchpad.Add(ability.Attributes.RequiredTechList[j]);
                }

                var techCollectionComponent = entity.GetComponent<TechCollectionComponent>();
                if (techCollectionComponent != null)
                {
                    for (int j = 0; j < techCollectionComponent.Techs.Count; ++j)
                    {
                        mTechScratchpad.Add(techCollectionComponent.Techs[j]);
                    }
                }

                ability.TechRequirementsMet = mRequirementValidator.IsSatisfied(ability.Attributes.RequiredTechList, entity, consistencyRecord);

                // Every ability down the toggle chain receives the source's result, so a
                // toggled-off form cannot outlive the source's requirements.
                Ability disableToggleAbility = ability.ToggleToAbility;
                while (disableToggleAbility != null)
                {
                    disableToggleAbility.TechRequirementsMet = ability.TechRequirementsMet;
                    disableToggleAbility = disableToggleAbility.ToggleToAbility;
                }

                // The dirty flag is cleared only when a relevant tech changed; otherwise the
                // ability stays dirty and is checked again on later ticks.
                ability.TechRequirementsDirty = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAbilities(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // Tried just providing stack trace in the following warn, but understanding this log requires too much in-depth knowledge of the code.
            // The intended way to look at this should be: if occurring(usually some sort of problem with networking or state replication), then figure out why this is hapening.
            // Is it a problem that were not dealing with correctly; a synchronism problem; something else!?
            Verify.False(SimEngine.MemberEngine.ReplayMode, "Processing abilities during network state replication. Investigate non-network event handling.");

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
                // Debug names are set for each ability so that logs raised during the tick
                // identify the source.
                GameplayDebug.AbilitySourceName = entity.Attributes.Name;
                Ability ability = abilityCollectionComponent.Abilities[j];

                // Each ability gets a full fixed step of time, whatever the other abilities
                // consumed.
                Real processorTimeRemainingForTick = mDeltaTime;
                AbilityStateBase nextState = null;

                do
                {
                    GameplayDebug.AbilityName = $"{ability.Attributes.Name}({ability.CurrentState.GetType()})";
                    // CurrentState must not be null here, since GetType and TickState are called
                    // on it without a check.
                    nextState = ability.CurrentState.TickState(entity, new AbilityStatePayload(ability, EventBroadcaster, mGameAttributes, mAbilityStatePools), processorTimeRemainingForTick);
                    // Returning the same state, or null, ends the loop for this ability this tick.
                    if (nextState == null || ReferenceEquals(nextState, ability.CurrentState))
                    {
                        break;
                    }

                    TransitionStates(entity, ability, ability.CurrentState, nextState, new AbilityStatePayload(ability, EventBroadcaster, mGameAttributes, mAbilityStatePools));
                    // Keeps ticking the new state with whatever time the previous one left over,
                    // so several transitions can happen in a single step.
                    processorTimeRemainingForTick = ability.ProcessorTimeRemainingForTick;
                }
                while (processorTimeRemainingForTick > Real.Zero);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransitionStates(Entity<Sim> entity, Ability ability, AbilityStateBase fromState, AbilityStateBase toState, AbilityStatePayload payload)
        {
            // The order is fixed: exit the old state, install the new one, then enter;
            // InitTimeInitialized checks that CurrentState is already the new state.
            fromState.Exit(entity, payload);
            ability.CurrentState = toState;
            // The requested autocast setting takes effect at each transition, and the active flag
            // is cleared until it is copied again.
            ability.AutocastNext = ability.AutocastActive;
            ability.AutocastActive = false;

            // Presentation is notified only when a transition buffer exists.
            if (mStateTransitions != null)
            {
                mStateTransitions.Clear(true);
                mStateTransitions.Add(
                    new GroupAbilityStateTransitionEvent.AbilityStateTransition()
                    {
                        FromState = fromState.GetStateFlag(),
                        ToState = toState.GetStateFlag()
                    });

                ability.Attributes.HandleLocalPresentationChanges(entity, mStateTransitions);
            }

            toState.Enter(entity, payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
        {
            CastAbility(ev.NetworkData.From, ev.NetworkData.Ability);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // A duplicate stage event is a contract violation and is reported, not ignored.
            Verify.AreNotEqual(ev.FromStage, ev.ToStage, "Entities should never switch into the same lifetime stage, expecting no duplicate events; ev = {0}", ev);

            if (ev.ToStage == EntityLifetimeStage.Finalize)
            {
                var abilityCollectionComponent = ev.Entity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
                if (hasAbilityCollection)
                {
                    // Finalize removes every ability, including those that persist through
                    // lifetime.
                    DeactivateAndRemoveAllAbilities(ev.Entity, ev.Entity.GetComponent<AbilityCollectionComponent>());
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAbilityCollectionComponentAttached(AbilityCollectionComponentAttachedEvent ev)
        {
            // Uses the same stage as both from and to, so a newly attached component with stage
            // Undefined gets its full ability list.
            UpdateAbilityCollectionForLifetimeStage(ev.EntityId, ev.AbilityCollectionComponent, ev.EntityProcess.EntityLifetimeStage, ev.EntityProcess.EntityLifetimeStage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTechModifiedEvent(TechModifiedEvent<Sim> ev)
        {
            Verify.AreEqual(ev.EntityProcess.EntityId, ev.EntityId, "We should only return updates for the entity that we a requested to listen to updates from");
            // Each tech is expected at most once per tick; the set would absorb a duplicate
            // anyway.
            Verify.False(mModifiedTechForTick.Contains(ev.ModifiedTech), "Tech events are not intended to be doubled up");

            mModifiedTechForTick.Add(ev.ModifiedTech);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActionThreadTerminatedEventHandler(ActionThreadTerminatedEvent ev)
        {
            Entity<Sim> entity = ev.ActionStateContainer.AssociatedEntity;

            // Assumes every terminated thread heard here belongs to an ability trigger context;
            // any other container would fail this cast.
            AbilityActionTriggerContext abilityActionTriggerContext = (AbilityActionTriggerContext)ev.ActionStateContainer;

            // Ignore other patterns of thread termination.
            if (ev.ExitValue != ActionResult.ConditionMet)
            {
                return;
            }

            Ability associatedAbility = abilityActionTriggerContext.AssociatedAbility;

            // A late termination that arrives after casting has ended is ignored.
            if (associatedAbility.CurrentState.GetStateFlag() != AbilityStateFlags.Casting)
            {
                return;
            }

            associatedAbility.LastCastActionResult = ev.ExitValue;
            entity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
            if (hasAbilityCollection)
            {
                abilityActionTriggerContext.EndCasting();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CastAbilityEventHandler(CastAbilityEvent ev)
        {
            var abilityCollectionComponent = ev.Entity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
            if (!hasAbilityCollection)
            {
                // Provided as safety for order of events bugs... this requires investigation to determine why a CastAbilityEvent is being dispatched for an entity w/o Abilities.
                CastLog.Warn("CastAbility: Entity {0} does not have an AbilityCollectionComponent", ev.Entity.Attributes.Name);
                return;
            }

            // The indexer is used directly, so the ability type must be present in the collection.
            Ability ability = abilityCollectionComponent.Abilities[ev.AbilityType];
            CastAbility(ev.Entity, ability);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ModifyAbilityCollectionRequestEventHandler(ModifyAbilityCollectionRequestEvent ev)
        {
            // Queued, not applied here, because the request may arrive while the abilities are
            // being iterated.
            mAbilityModificationRequests.Add(new AbilityModificationRequest(ev.Entity, ev.AbilityUnlock, ev.Operation));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetAbilityFaceTargetRequestEventHandler(ResetAbilityFaceTargetRequestEvent ev)
        {
            mAbilityFaceTargetsToReset.Add(ev.Entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetAbilityAutocastStateEventHandler(SetAbilityAutocastStateEvent ev)
        {
            // Assumes the entity has the component; there is no has-check here, unlike the other
            // handlers.
            var abilityCollection = ev.Entity.GetComponent<AbilityCollectionComponent>();

            // A null attributes value applies the change to every ability on the entity.
            if (ev.AbilityAttributes != null)
            {
                Ability ability = abilityCollection.Abilities.Find(ev.AbilityAttributes);
                if (ability == null)
                {
                    return;
                }

                switch (ev.AutocastState)
                {
                    case SetAbilityAutocastStateEvent.State.Enable:
                        // Only the requested flag changes; it becomes active at the next state
                        // transition.
                        ability.AutocastNext = true;
                        break;

                    case SetAbilityAutocastStateEvent.State.Disable:
                        ability.AutocastNext = false;
                        break;

                    case SetAbilityAutocastStateEvent.State.Toggle:
                        ability.AutocastNext = !ability.AutocastNext;
                        break;
                }
            }
            else
            {
                for (int i = 0; i < abilityCollection.Abilities.Count; i++)
                {
                    switch (ev.AutocastState)
                    {
                        case SetAbilityAutocastStateEvent.State.Enable:
                            abilityCollection.Abilities[i].AutocastNext = true;
                            break;

                        case SetAbilityAutocastStateEvent.State.Disable:
                            abilityCollection.Abilities[i].AutocastNext = false;
                            break;

                        case SetAbilityAutocastStateEvent.State.Toggle:
                            abilityCollection.Abilities[i].AutocastNext = !abilityCollection.Abilities[i].AutocastNext;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Exposes this processor through the triggerer interface so that pooled action components
        /// can release contexts back to it.
        /// </summary>
        private IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters> ActionTriggerer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get { return this; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        AbilityActionTriggerContext IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters>.Reserve(AbilityActionTriggerParameters parameters)
        {
            // Context pool reserve and release go only through this processor's stack pool.
            return mActionTriggerContextPool.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IActionTriggerer<AbilityActionTriggerContext, AbilityActionTriggerParameters>.Release(AbilityActionTriggerContext actionTriggerContext)
        {
            mActionTriggerContextPool.Release(actionTriggerContext);
        }

        /// <summary>
        /// Puts each source ability whose trigger record matches the event directly into a fresh
        /// cooldown with that record's initial cooldown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerEventResponse(Entity<Sim> casterEntity, AbilityAttributes abilityAttributes, AbilityTriggerEventID eventID)
        {
            casterEntity.GetComponent<AbilityCollectionComponent>(out var hasAbilityCollection);
            if (!hasAbilityCollection)
            {
                return;
            }

            var abilityCollection = casterEntity.GetComponent<AbilityCollectionComponent>().Abilities;

            for (int i = 0; i < abilityAttributes.TriggerRecordList.Count; ++i)
            {
                AbilityTriggerRecord abilityTriggerRecord = abilityAttributes.TriggerRecordList[i];
                // Events are matched by taxonomy key name, not by object identity.
                if (abilityTriggerRecord.EventID.TaxonomyKeyName != eventID.TaxonomyKeyName)
                {
                    continue;
                }

                // The source ability must be present; Find returning null would throw on the next
                // line.
                Ability sourceAbility = abilityCollection.Find(abilityTriggerRecord.SourceAttributes);
                // Replaces CurrentState without calling Exit or Enter, and the old pooled state is
                // not released here.
                sourceAbility.CurrentState = CooldownAbilityState.Pool.Reserve();
                ((CooldownAbilityState)sourceAbility.CurrentState).Setup(abilityTriggerRecord.InitialCooldown);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CastAbility(Entity<Sim> casterEntity, Ability ability)
        {
            AbilityAttributes abilityAttributes = ability.Attributes;

            var abilityCollection = casterEntity.GetComponent<AbilityCollectionComponent>().Abilities;
            for (int i = 0; i < abilityCollection.Count; ++i)
            {
                Ability casterAbility = abilityCollection[i];

                // All existing triggers are dropped before the new ones are built, so triggers
                // from an earlier cast do not carry over.
                casterAbility.ActiveStatefulEventTriggers.Clear(false);
                Collection<AbilityStatefulEventTrigger>.ConstListEnumerator complementaryTriggerRecords
                    = abilityAttributes.ComplementaryTriggerRecordList.GetConstEnumerator();
                while (complementaryTriggerRecords.MoveNext())
                {
                    var complementaryTriggerRecord = complementaryTriggerRecords.Current;
                    if (complementaryTriggerRecord.SourceAttributes == casterAbility.Attributes)
                    {
                        // Each matching complementary record reserves its own trigger context from
                        // the pool.
                        casterAbility.ActiveStatefulEventTriggers.Add(
                            new StatefulEventTriggerActionRecord<AbilityStatefulEventTrigger, AbilityTriggerEventID>(
                                complementaryTriggerRecord, AbilityTriggerEventID.OffCooldown,
                                ability.Attributes.OnCooldownAction,
                                mActionTriggerContextPool.Reserve()));
                    }
                }
            }

            for (int i = 0; i < abilityAttributes.TriggerRecordList.Count; ++i)
            {
                AbilityTriggerRecord abilityTriggerRecord = abilityAttributes.TriggerRecordList[i];
                Ability triggeringAbility = abilityCollection.Find(abilityTriggerRecord.SourceAttributes);
                // Clears the trigger sources again, dropping any complementary triggers just added
                // for those abilities.
                triggeringAbility.ActiveStatefulEventTriggers.Clear(false);
            }

            for (int i = 0; i < abilityAttributes.TriggerRecordList.Count; ++i)
            {
                AbilityTriggerRecord abilityTriggerRecord = abilityAttributes.TriggerRecordList[i];
                if (abilityTriggerRecord.EndingAction != null)
                {
                    AbilityActionTriggerContext actionTriggerContext = mActionTriggerContextPool.Reserve();

                    Ability triggeringAbility = abilityCollection.Find(abilityTriggerRecord.SourceAttributes);
                    triggeringAbility.ActiveStatefulEventTriggers.Add(
                        new StatefulEventTriggerActionRecord<AbilityStatefulEventTrigger, AbilityTriggerEventID>(abilityTriggerRecord, AbilityTriggerEventID.End, abilityTriggerRecord.EndingAction, actionTriggerContext));
                }
            }

            for (int i = 0; i < abilityAttributes.ComplementaryTriggerRecordList.Count; ++i)
            {
                AbilityStatefulEventTrigger complementaryTriggerRecord = abilityAttributes.ComplementaryTriggerRecordList[i];

                Ability triggeringAbility = abilityCollection.Find(complementaryTriggerRecord.SourceAttributes);
                for (int j = 0; j < triggeringAbility.ActiveStatefulEventTriggers.Count; ++j)
                {
                    StatefulEventTriggerActionRecord<AbilityStatefulEventTrigger, AbilityTriggerEventID> triggerActionRecord =
                        triggeringAbility.ActiveStatefulEventTriggers[j];

                    if (triggerActionRecord.TriggerRecord.EventID.TaxonomyKeyName == complementaryTriggerRecord.EndEventID.TaxonomyKeyName)
                    {
                        // Swap-remove moves the last item into slot j, so j is stepped back to
                        // check that item as well.
                        triggeringAbility.ActiveStatefulEventTriggers.SwapRemoveAt(j--);
                    }
                }
            }

            for (int i = 0; i < abilityCollection.Count; ++i)
            {
                Ability casterAbility = abilityCollection[i];
                for (int j = 0; j < casterAbility.ActiveStatefulEventTriggers.Count; ++j)
                {
                    // One action component is added per surviving trigger, each driving its own
                    // reserved context.
                    mEntityProcess.AddComponent(
                        ActionComponent<AbilityActionTriggerParameters, AbilityActionTriggerContext>.Reserve(casterAbility.ActiveStatefulEventTriggers[j].Context as AbilityActionTriggerContext,
                            this.ActionTriggerer),
                        casterEntity);
                }
            }

            // The cooldown response for OnCast runs last, after all triggers are in place.
            TriggerEventResponse(casterEntity, abilityAttributes, AbilityTriggerEventID.OnCast);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAbilityCollectionForLifetimeStage(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent, EntityLifetimeStage fromStage, EntityLifetimeStage toStage)
        {
            // If we exited final stage, clean up operations are assumed to have happened.
            if (fromStage == EntityLifetimeStage.Finalize)
            {
                return;
            }

            // If stage has been bumped past final, then also we have nothing to do.
            if (toStage == EntityLifetimeStage.PastFinalize)
            {
                return;
            }

            // Non-persistent abilities are dropped on every stage change; persistent ones are only
            // exited and then re-entered below.
            DeactivateAndRemoveAllNonPersistentAbilities(casterEntity, abilityCollectionComponent);

            // The first attach (from Undefined) populates the component from its attributes
            // instead of restoring persistent abilities.
            if (fromStage == EntityLifetimeStage.Undefined)
            {
                for (int i = 0; i < abilityCollectionComponent.Attributes.AbilityList.Count; ++i)
                {
                    AddAbility(abilityCollectionComponent, abilityCollectionComponent.Attributes.AbilityList[i], true, casterEntity);
                }

                return;
            }

            TryAddPreviousPersistentAbilities(casterEntity, abilityCollectionComponent, fromStage, toStage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TryAddPreviousPersistentAbilities(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent, EntityLifetimeStage fromStage, EntityLifetimeStage toStage)
        {
            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];
                
                // Re-enters the current state of each persistent ability that was exited during
                // the removal pass.
                if (ability.PersistThroughLifetime)
                {
                    var abilityState = ability.CurrentState;
                    abilityState.Enter(casterEntity, new AbilityStatePayload(ability, EventBroadcaster, mGameAttributes, mAbilityStatePools));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeactivateAndRemoveAllNonPersistentAbilities(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent)
        {
            // Iterates backwards because SwapRemoveAt moves the last item into slot i.
            for (int i = abilityCollectionComponent.Abilities.Count - 1; i >= 0; --i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];

                // Persistent abilities keep their state object; it is only exited so that it can
                // be entered again later.
                if (ability.PersistThroughLifetime)
                {
                    // Clean up switch to neutral state.
                    var abilityState = ability.CurrentState;
                    abilityState.Exit(casterEntity, new AbilityStatePayload(ability, EventBroadcaster, mGameAttributes, mAbilityStatePools));
                    continue;
                }

                ShutdownAbility(casterEntity, ability);

                abilityCollectionComponent.Abilities.SwapRemoveAt(i);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeactivateAndRemoveAllAbilities(Entity<Sim> casterEntity, AbilityCollectionComponent abilityCollectionComponent)
        {
            // Iterates backwards because RemoveAbility swaps items out of the collection.
            for (int i = abilityCollectionComponent.Abilities.Count - 1; i >= 0; --i)
            {
                Ability ability = abilityCollectionComponent.Abilities[i];

                // Clean up switch to neutral state.
                var abilityState = ability.CurrentState;
                // Exit runs before ShutdownAbility swaps in idle, so the real state cleans up its
                // remote effects.
                abilityState.Exit(casterEntity, new AbilityStatePayload(ability, EventBroadcaster, mGameAttributes, mAbilityStatePools));

                ShutdownAbility(casterEntity, ability);

                // RemoveAbility calls ShutdownAbility a second time; the second call finds idle
                // already installed.
                RemoveAbility(casterEntity, abilityCollectionComponent, ability.Attributes);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutdownAbility(Entity<Sim> casterEntity, Ability ability)
        {
            var abilityState = ability.CurrentState;
            // The idle singleton is shared and must never be released to a pool.
            if (!ReferenceEquals(abilityState, IdleAbilityState.Instance))
            {
                // The non-idle state goes back to its pool and is replaced with idle, so
                // CurrentState never refers to a released object.
                Pool.ReleaseObject(abilityState);
                ability.CurrentState = IdleAbilityState.Instance;
            }

            if (ability.OnCastActionState != null)
            {
                ability.OnCastActionState.DeactivateActionThread(casterEntity, GroupSimReleaseActionStateEvent.Mode.ExitPending);
            }

            ability.ActiveStatefulEventTriggers.Clear(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddAbility(AbilityCollectionComponent abilityCollectionComponent, AbilityObjectBase abilityObjectBase, bool persistThroughLifetime, Entity<Sim> abilityOwner)
        {
            // Toggle attributes add a source and target pair; anything else that is not
            // AbilityAttributes is ignored.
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddToggleAbility(AbilityCollectionComponent abilityCollectionComponent, ToggleAbilityAttributes toggleAbilityAttributes, bool persistThroughLifetime, Entity<Sim> abilityOwner)
        {
            // The source may autocast at spawn; the target never does.
            AddSingleAbility(abilityCollectionComponent, toggleAbilityAttributes.SourceAbility,
                    persistThroughLifetime, DoesNonToggleAbilityAutocastOnInitialization(toggleAbilityAttributes.SourceAbility), abilityOwner);

            // The target skips AddSingleAbility's duplicate check and relies on the name check in
            // AddAbilityInstance.
            Ability targetAbility = AddAbilityInstance(abilityCollectionComponent, toggleAbilityAttributes.TargetAbility, persistThroughLifetime, false, abilityOwner);

            Ability sourceAbility = abilityCollectionComponent.Abilities.Find(toggleAbilityAttributes.SourceAbility);
            // Find can return null if the source was rejected as a duplicate.
            sourceAbility.ToggleToAbility = targetAbility;
        }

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Ability AddAbilityInstance(AbilityCollectionComponent abilityCollectionComponent, AbilityAttributes abilityAttributes, bool persistThroughLifetime, bool autocastOnceOnInit, Entity<Sim> abilityOwner)
        {
            Ability ability = AbilityCollectionComponent.ReserveAbility(abilityAttributes, persistThroughLifetime);
            // Marked dirty so that the next tech change re-evaluates this ability.
            ability.TechRequirementsDirty = true;

            // TechRequirementsMet comes from ReserveAbility before any evaluation, so this reads
            // the value the reserved object holds at this point.
            ability.AutocastActive = (abilityAttributes.AlwaysAutocast || autocastOnceOnInit) && ability.TechRequirementsMet;

            ability.CurrentState = IdleAbilityState.Instance;

            if (ability.AutocastActive)
            {
                // An ability that starts autocasting is forced to persist through lifetime
                // changes.
                ability.PersistThroughLifetime = true;
            }

            int abilitiesCount = 0;
            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                if (abilityCollectionComponent.Abilities[i].Attributes.TaxonomyKeyName == abilityAttributes.TaxonomyKeyName)
                {
                    ability.TechRequirementsDirty = true;

                    ++abilitiesCount;
                }
            }

            // A name collision returns null without adding, and the reserved Ability is not
            // released on this path.
            if (abilitiesCount != 0)
            {
                Verify.True(false, "Ability attribute name is duplicated in another ability.");
                return null;
            }

            // The ability must be in the collection before its action thread starts and before the
            // AbilityAdded triggers run.
            abilityCollectionComponent.Abilities.Add(ability);

            if (ability.OnCastActionState != null)
            {
                ability.OnCastActionState.ActivateActionThread(mEntityProcess, abilityOwner, ability.OnCastActionThreadTerminatedCallback);
            }

            AbilityUtility.PerformStatefulEventTriggers(abilityAttributes, EventBroadcaster, abilityOwner, AbilityTriggerEventID.AbilityAdded, ActionTriggerer);

            return ability;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DoesNonToggleAbilityAutocastOnInitialization(AbilityAttributes abilityAttributes)
        {
            return abilityAttributes.AlwaysAutocast;
        }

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
                // The 'as' cast yields null for a non-ability object, which then matches no entry.
                RemoveSingleAbility(entity, abilityCollectionComponent, ability);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveToggleAbility(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, ToggleAbilityAttributes toggleAbilityAttributes)
        {
            // Remove toggle off ability
            Ability abilityTarget = abilityCollectionComponent.Abilities.Find(toggleAbilityAttributes.TargetAbility);
            if (abilityTarget != null)
            {
                // Removing the target goes through RemoveAbilityInstance, which follows any
                // further toggle links.
                RemoveAbilityInstance(entity, abilityCollectionComponent, abilityTarget);
            }
            else
            {
                Verify.True(false, "Should not be able to deactivate an ability we don't have");
            }

            // Clear out toggle links
            Ability abilitySource = abilityCollectionComponent.Abilities.Find(toggleAbilityAttributes.SourceAbility);
            if (abilitySource != null)
            {
                // The link is cleared first so that removing the source does not recurse into the
                // target, which has already been removed.
                abilitySource.ToggleToAbility = null;
            }

            // Toggle-off should cause the OnRemove action for Source to be triggered also.
            RemoveSingleAbility(entity, abilityCollectionComponent, toggleAbilityAttributes.SourceAbility);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveSingleAbility(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, AbilityAttributes abilityAttributes)
        {
            for (int i = 0; i < abilityCollectionComponent.Abilities.Count; ++i)
            {
                if (abilityCollectionComponent.Abilities[i].Attributes == abilityAttributes)
                {
                    Ability ability = abilityCollectionComponent.Abilities[i];
                    RemoveAbilityInstance(entity, abilityCollectionComponent, ability);
                    // Stops at the first match; duplicates are prevented when abilities are added.
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAbilityInstance(Entity<Sim> entity, AbilityCollectionComponent abilityCollectionComponent, Ability ability)
        {
            L.Assert(GameplayDebug.Ability("Remove ability", ability.Attributes));

            // Abilities marked with network data broadcast their removal first, so remote peers
            // can follow.
            if (ability.Attributes.NetworkData)
            {
                AbilityOrderTransitionEvent.NetworkStructure networkStructure = new AbilityOrderTransitionEvent.NetworkStructure
                {
                    Ability = ability.Attributes,
                    From = entity,
                    FromOrderType = AbilityOrderTransitionEvent.NetworkOrderType.None,
                    ToOrderType = AbilityOrderTransitionEvent.NetworkOrderType.None,
                };

                AbilityOrderTransitionEvent networkUpdateEvent = AbilityOrderTransitionEvent.Create(networkStructure);
                EventBroadcaster.Broadcast(AbilityOrderTransitionEvent.NetworkChannelId, networkUpdateEvent);
            }

            if (ability.ToggleToAbility != null)
            {
                // Removes the whole toggle chain before the ability itself.
                RemoveAbilityInstance(entity, abilityCollectionComponent, ability.ToggleToAbility);
            }

            ShutdownAbility(entity, ability);

            AbilityUtility.PerformStatefulEventTriggers(ability.Attributes, EventBroadcaster, entity, AbilityTriggerEventID.AbilityRemoved, ActionTriggerer);

            // Removed last, after the triggers have fired with the ability still present.
            abilityCollectionComponent.Abilities.SwapRemove(ability);
        }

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
