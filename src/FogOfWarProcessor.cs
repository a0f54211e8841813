using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //----------------------------------------------------------------------------
    //-- FogOfWarProcessor                                                      --
    //----------------------------------------------------------------------------
    public sealed class FogOfWarProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<SightChecker>
    {
        //--------------------------------------------------------------------------
        //-- Private Members                                                      --
        //--------------------------------------------------------------------------
        private const int kExpectedCommanders = 8;

        /// <summary>
        /// A circle of this radius around the unit's position stands in for its footprint in
        /// sight queries.
        /// </summary>
        private static readonly Real kSpottableMinimumRadius = Real.Half;

        /// <summary>
        /// Delegate fields are held for reuse across ticks; each mirrors one per-spottable or
        /// per-commander step of DoProcess.
        /// </summary>
        private readonly Action<Entity<Sim>> mRefreshVisionSharingDelegate;
        private readonly Action<Entity<Sim>> mShiftSpotMapsDelegate;
        private readonly Action<Entity<Sim>> mTickAttackRecordsDelegate;
        private readonly Action<Entity<Sim>> mSetDefaultSpotStateDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mRevealAttackersDelegate;
        private readonly Action<Entity<Sim>> mReuseLastObserversDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mDetectSpottableDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mPostSpotStateEventIfNeededDelegate;
        private Real mDeltaTime;

        private static readonly Name sAttackRecordsLabel = new Name("Attack Records");
        private static readonly Name sLastSeenByCountLabel = new Name("Last Seen By Count");
        private static readonly Name sCommanderSpotMapLabel = new Name("Commander Spot Map");

        /// <summary>
        /// Set by the IUse bind callbacks before OnInitialize, and cleared again on unbind.
        /// </summary>
        private GameAttributes mGameAttributes;
        private SightChecker mSightChecker;
        private readonly Collection<Entity<Sim>> mCommanders = new Collection<Entity<Sim>>();
        private IEventBroadcaster mEventBroadcaster;
        private StackPool<AttackRecord> mAttackRecordPool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FogOfWarProcessor()
            : base(SimProfilerCategory.FogOfWar, "Fog Of War Processor")
        {
            mRefreshVisionSharingDelegate = RefreshVisionSharing;
            mShiftSpotMapsDelegate = ShiftSpotMaps;
            mTickAttackRecordsDelegate = TickAttackRecords;
            mSetDefaultSpotStateDelegate = SetDefaultSpotState;
            mRevealAttackersDelegate = RevealAttackers;
            mReuseLastObserversDelegate = ReuseLastObservers;
            mDetectSpottableDelegate = DetectSpottable;
            mPostSpotStateEventIfNeededDelegate = PostSpotStateEventIfNeeded;
        }

        //--------------------------------------------------------------------------
        //-- SimProcessorBase Methods                                             --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            // Sized for the expected commander count so the usual number of commander creations
            // does not grow the collection.
            mCommanders.Resize(kExpectedCommanders);

            mAttackRecordPool = new StackPool<AttackRecord>();
            // The entity process broadcasts the simulation's events; the listeners below are
            // removed again in OnShutdown.
            mEventBroadcaster = entityProcess;

            // Attack records count down by the simulation's fixed delta time.
            mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;

            // Listeners are removed in OnShutdown with the same handlers; a mismatch there would
            // leave a stale handler on the broadcaster.
            mEventBroadcaster.AddListener<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
            mEventBroadcaster.AddListener<FogOfWarComponentAttachedEvent>(OnFogOfWarComponentAttachedEvent);
            mEventBroadcaster.AddListener<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            mEventBroadcaster.AddListener<HitEvent>(OnHitEvent);
            mEventBroadcaster.AddListener<BuffCalculatedEvent<Sim>>(OnBuffCalculatedEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster.RemoveListener<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
            mEventBroadcaster.RemoveListener<FogOfWarComponentAttachedEvent>(OnFogOfWarComponentAttachedEvent);
            mEventBroadcaster.RemoveListener<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            mEventBroadcaster.RemoveListener<HitEvent>(OnHitEvent);
            mEventBroadcaster.RemoveListener<BuffCalculatedEvent<Sim>>(OnBuffCalculatedEvent);

            // The broadcaster is let go after the RemoveListener calls because they still use it.
            mEventBroadcaster = null;

            mCommanders.Clear();
            mAttackRecordPool = null;

            base.OnShutdown(entityProcess);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The cast assumes this processor only ever runs on the simulation; any other process
            // type throws here.
            var simulation = (SimulationBase)entityProcess;

            // Outside of gameplay no sight checks run and spot maps keep their previous values.
            if (simulation.Stage != SimLifetimeStage.Running)
            {
                return;
            }

            // The observers' latest sight rects are taken into the commanders' sight, so this
            // must come before any QueryCommanderSight call this tick.
            mSightChecker.Calculate();

            // Do commander specific logic
            for (int commanderEntityIndex = 0; commanderEntityIndex < mCommanders.Count; ++commanderEntityIndex)
            {
                var commanderEntity = mCommanders[commanderEntityIndex];

                // Refresh vision sharing configuration
                RefreshVisionSharing(commanderEntity);

                // Tick all the attack records (will expire or move to the next time step
                TickAttackRecords(commanderEntity);
            }

            // We iterate over the spottables and generate spot states for them
            var spottables = entityProcess.EntitySystem.Query().HasAll<FogOfWarComponent>();
            // Per spottable the order is fixed: shift maps, default state, reveal attackers, reuse
            // last observers, detect, then post events. DetectSpottable relies on the states the
            // steps before it wrote this tick.
            foreach (var spottableEntity in spottables)
            {
                if(spottableEntity.HasComponent<FogOfWarComponent>() == false)
                {
                    // Cannot have FOW without it's component
                    continue;
                }

                // Shift spot maps for commanders that could see us
                ShiftSpotMaps(spottableEntity);

                // Set our spot state as unknown before we calculate our spot map
                SetDefaultSpotState(spottableEntity);

                // Reveal the attackers for a set number of time steps into the future
                RevealAttackers(spottableEntity, consistencyRecord);

                // The commanders that saw the unit last time step are asked first
                ReuseLastObservers(spottableEntity);

                // Detect all the commanders that currently see the unit
                DetectSpottable(spottableEntity, consistencyRecord);

                // Check to see if we need alerts. This uses the spot map to generate alerts
                PostSpotStateEventIfNeeded(spottableEntity, consistencyRecord);
            }
        }

        //--------------------------------------------------------------------------
        //-- Private Methods                                                      --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshVisionSharing(Entity<Sim> commander)
        {
            var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
            commanderComponent.Reset();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShiftSpotMaps(Entity<Sim> entity)
        {
            var fowComponent = entity.GetComponent<FogOfWarComponent>();

            for (int commanderIndex = 0; commanderIndex < mCommanders.Count; ++commanderIndex)
            {
                var commanderEntity = mCommanders[commanderIndex];

                // Last tick's state moves to the previous map; a commander without one yet gets
                // the entity's default, so a first sighting already counts as a change.
                fowComponent.PreviousCommanderSpotMap[commanderEntity] = fowComponent.HasCurrentSpotStateForCommander(commanderEntity)
                    ? fowComponent.GetCurrentSpotStateForCommander(commanderEntity)
                    : fowComponent.GetDefaultSpotState();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TickAttackRecords(Entity<Sim> commander)
        {
            var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
            var attackRecords = commanderComponent.AttackRecords;

            // Records whose reveal time runs out, or whose attacker is gone, are returned to the
            // pool and removed. The index is stepped back so the element moved into slot i is not
            // skipped.
            for (int attackRecordIndex = 0; attackRecordIndex < attackRecords.Count; ++attackRecordIndex)
            {
                var attackRecord = attackRecords[attackRecordIndex];

                // Reveal counts down by the fixed delta time. For example, 1.0 with a delta of
                // 0.25 expires on the fourth tick.
                attackRecord.Reveal -= mDeltaTime;
                if (attackRecord.Reveal <= Real.Zero || !attackRecord.Attacker.IsAlive)
                {
                    ReleaseAttackRecord(attackRecord);

                    attackRecords.RemoveAt(attackRecordIndex);
                    --attackRecordIndex;
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetDefaultSpotState(Entity<Sim> spottable)
        {
            var fowComponent = spottable.GetComponent<FogOfWarComponent>();

            for (int i = 0; i < mCommanders.Count; ++i)
            {
                var commander = mCommanders[i];

                // By default just reset: nobody has looked at the unit yet this time step.
                fowComponent.CommanderSpotMap[commander] = fowComponent.GetDefaultSpotState();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RevealAttackers(Entity<Sim> spottable, IConsistencyRecord consistencyRecord)
        {
            var spottableFow = spottable.GetComponent<FogOfWarComponent>();

            // Iterate all the commanders and see if the unit attacked them lately: each one that
            // still holds a record of it sees it revealed.
            for (int i = 0; i < mCommanders.Count; ++i)
            {
                var commander = mCommanders[i];
                var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
                var attackRecord = commanderComponent.FindExistingRecordFromAttacker(spottable);
                if (attackRecord == null)
                {
                    continue;
                }

                spottableFow.SetCurrentSpotStateForCommanderIfGreater(SpotState.Revealed, commander);
                consistencyRecord?.AddElement(sAttackRecordsLabel, spottable.GetChecksum());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReuseLastObservers(Entity<Sim> spottable)
        {
            var fowComponent = spottable.GetComponent<FogOfWarComponent>();
            if (!EntityIsCapturable(spottable) || !EntityIsSpottedBySight(fowComponent))
            {
                return;
            }

            // See if we could reuse our last known observers
            var lastSeenByCount = fowComponent.LastSeenBy.Count;
            for (int i = 0; i < lastSeenByCount; ++i)
            {
                var commander = fowComponent.LastSeenBy[i];

                // Don't reuse this observer if the observer is dead
                if(ObserverCanBeReused(commander) == false)
                {
                    continue;
                }

                var circle = new Circle(PositionComponent.GetPosition2(spottable), kSpottableMinimumRadius);

                var querySuccess = QueryCommanderSight(commander, spottable, circle, fowComponent).CanSee;
                if (querySuccess == false)
                {
                    continue;
                }

                fowComponent.SetCurrentSpotStateForCommanderIfGreater(SpotState.Spotted, commander);

                // The first commander that still sees the unit is enough; the remaining ones are
                // left to DetectSpottable.
                break;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetectSpottable(Entity<Sim> spottable, IConsistencyRecord consistencyRecord)
        {
            var fowComponent = spottable.GetComponent<FogOfWarComponent>();

            // Detection runs only for units that can be spotted, and only by sight for those whose
            // detectability is decided by sight.
            if (EntityIsCapturable(spottable) == false || EntityIsSpottedBySight(fowComponent) == false)
            {
                return;
            }

            // A minimum-radius circle around the unit's position stands in for its footprint in
            // stealth detection queries; sight queries measure its shape.
            var circle = new Circle(PositionComponent.GetPosition2(spottable), kSpottableMinimumRadius);

            // We iterate over all commanders and check one by one
            for (int commanderIndex = 0; commanderIndex < mCommanders.Count; ++commanderIndex)
            {
                var commanderEntity = mCommanders[commanderIndex];

                // If we're already being tracked check for telemetry data for consistency
                bool isRecorded = fowComponent.IsSpottedByCommander(commanderEntity);

                // Don't check again if we're already being checked
                if (isRecorded == true)
                {
                    continue;
                }

                var querySuccess = QueryCommanderSight(commanderEntity, spottable, circle, fowComponent).CanSee;

                // Do what we need if we could not spot it
                if (querySuccess == false)
                {
                    continue;
                }

                // This commander can see us, commit data
                fowComponent.SetCurrentSpotStateForCommanderIfGreater(SpotState.Spotted, commanderEntity);
                consistencyRecord?.AddElement(sCommanderSpotMapLabel, commanderEntity.GetChecksum());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetectSpottable(Entity<Sim> spottable)
        {
            DetectSpottable(spottable, null);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PostSpotStateEventIfNeeded(Entity<Sim> spottable, IConsistencyRecord consistencyRecord)
        {
            var fowComponent = spottable.GetComponent<FogOfWarComponent>();

            // Save last seen: the commanders that spot the unit now are the ones asked first next
            // time step. A unit nobody spots keeps none, so ReuseLastObservers will find no
            // candidates.
            fowComponent.LastSeenBy.Clear();
            for (int i = 0; i < mCommanders.Count; ++i)
            {
                if (fowComponent.IsSpottedByCommander(mCommanders[i]))
                {
                    fowComponent.LastSeenBy.Add(mCommanders[i]);
                }
            }
            consistencyRecord?.AddElement(sLastSeenByCountLabel, fowComponent.LastSeenBy.Count);

            // Generate Event
            if (fowComponent.HasSpotStateChanged() == false)
            {
                return;
            }

            // The event carries copies of the maps: releasing it clears the maps it holds, and the
            // component's own maps change again next time step.
            var spotStateEvent = SpotStateEvent.GetEvent(spottable,
                new Dictionary<Entity<Sim>, SpotState>(fowComponent.CommanderSpotMap),
                new Dictionary<Entity<Sim>, SpotState>(fowComponent.PreviousCommanderSpotMap),
                fowComponent.EntityIsInStealthMode);
            mEventBroadcaster.Broadcast(spotStateEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PostSpotStateEventIfNeeded(Entity<Sim> spottable)
        {
            PostSpotStateEventIfNeeded(spottable, null);
        }
        //----------------------------------------------------------------------
        //-- Private Event Methods                                            --
        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCommanderCreatedEvent(CommanderCreatedEvent<Sim> ev)
        {
            mCommanders.Add(ev.CreatedEntityCommander);
            AddCommanderFogOfWarComponent(ev.CreatedEntityCommander);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFogOfWarComponentAttachedEvent(FogOfWarComponentAttachedEvent ev)
        {
            // Spot events are posted for what the new component already holds.
            mPostSpotStateEventIfNeededDelegate(ev.Entity, null);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            if (ev.UpdatedEntity.IsValid == false)
            {
                return;
            }

            var fowComponent = ev.UpdatedEntity.GetComponent<FogOfWarComponent>();
            if (fowComponent == null)
            {
                return;
            }

            // Units no commander spotted were never tracked for the player, so there is nothing
            // to update.
            if (fowComponent.LastSeenBy.Count == 0)
            {
                return;
            }

            // We're shutting down
            if (ev.NewStage != EntityLifetimeStage.Shutdown)
            {
                PostSpotStateEventIfNeeded(ev.UpdatedEntity);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHitEvent(HitEvent ev)
        {
            for (int payloadIndex = 0; payloadIndex < ev.Payloads.Count; ++payloadIndex)
            {
                var hit = ev.Payloads[payloadIndex];
                var attacker = hit.Source;

                // Check to see if we have a valid attacker and victim
                if (hit.IsValid() == false || attacker.IsAlive == false || hit.Target.IsAlive == false)
                {
                    continue;
                }

                // Attackers without a fog-of-war element get a reveal duration of 0.
                var revealDuration = GetRevealAttackDuration(attacker);

                // The commander of the unit that was hit records the attack, unless it is allied
                // with the attacker
                var commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(hit.Target);
                if (commander.IsValid == false)
                {
                    continue;
                }

                // Allies already know about this unit
                var relation = CommanderRelationHelper.GetDiplomacyState(commander, attacker);
                if (relation == DiplomacyState.Self || relation == DiplomacyState.Friendly)
                {
                    continue;
                }

                // Record attack for this commander
                var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
                if (commanderComponent != null)
                {
                    RecordAttack(commanderComponent, attacker, revealDuration, hit.Target);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuffCalculatedEvent(BuffCalculatedEvent<Sim> ev)
        {
            foreach (var buffCalculated in ev.BuffedEntities)
            {
                var entity = buffCalculated.BuffOwner;

                if (EntityIsCapturable(entity) == false)
                {
                    continue;
                }

                // Initial events are posted again: the listeners recompute what the buffed
                // entity looks like to each commander.
                PostInitialEvents(entity);
            }
        }

        //----------------------------------------------------------------------
        //-- Private Helper Methods                                           --
        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddCommanderFogOfWarComponent(Entity<Sim> commanderEntity)
        {
            if(commanderEntity.HasComponent<CommanderFogOfWarComponent>())
            {
                return;
            }

            // The HasComponent guard ensures Reset runs only on a newly added component, never on
            // one already in use.
            var commanderComponent = commanderEntity.GetOrAdd<CommanderFogOfWarComponent>();
            commanderComponent.Reset();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetRevealAttackDuration(Entity<Sim> entity)
        {
            Real duration;

            if (entity.HasComponent<FogOfWarComponent>())
            {
                duration = entity.GetComponent<FogOfWarComponent>().Attributes.RevealAttackDuration;
            }
            else
            {
                duration = 0;
            }

            return duration;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool EntityIsSuspended(Entity<Sim> entity)
        {
            // An entity counts as suspended if it is gone or suspended.
            return (entity.IsAlive == false || entity.HasComponent<SuspendedFlag>());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool EntityIsCapturable(Entity<Sim> entity)
        {
            // if not active, then just assume it's not capturable
            if (entity.IsAlive == false)
            {
                return false;
            }

            // check for actual FOW component --- NOT all entities need forward observation
            if (entity.HasComponent<FogOfWarComponent>() == false)
            {
                return false;
            }

            // check for suspension / etc.
            if (EntityIsSuspended(entity))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Sight decides only for sight-based and stealth entities; an always hidden or always
        /// revealed one keeps its default state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool EntityIsSpottedBySight(FogOfWarComponent fowComponent)
        {
            var detectability = fowComponent.Attributes.Detectability;
            return detectability == Detectability.SightBased || detectability == Detectability.StealthMode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ObserverCanBeReused(Entity<Sim> observer)
        {
            return (observer.IsAlive);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CommanderSightResult<Sim> QueryCommanderSight(Entity<Sim> observingCommander, Entity<Sim> spottable, Circle circle, FogOfWarComponent spottableFow)
        {
            // Find an observer of the commander that sees the unit, edge to edge (a unit hidden
            // by camouflage only from inside it); a unit in stealth mode is found only where its
            // circle is within an observer's stealth detection range.
            if (!spottableFow.EntityIsInStealthMode)
            {
                var entityQuery = new CommanderSightEntityQuery<Sim>(observingCommander, spottable, circle.Position, false);

                return mSightChecker.QueryCommanderSight(entityQuery);
            }

            var query = new CommanderSightCircleQuery<Sim>(observingCommander, circle, spottableFow.EntityIsInStealthMode);

            return mSightChecker.QueryCommanderSight(query);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PostInitialEvents(Entity<Sim> spottable)
        {
            // Post the unit's spot states as they stand, next to how they stood before.
            var spottableFOW = spottable.GetComponent<FogOfWarComponent>();
            var spotStateEvent = SpotStateEvent.GetEvent(spottable,
                new Dictionary<Entity<Sim>, SpotState>(spottableFOW.CommanderSpotMap),
                new Dictionary<Entity<Sim>, SpotState>(spottableFOW.PreviousCommanderSpotMap),
                spottableFOW.EntityIsInStealthMode);
            mEventBroadcaster.Broadcast(spotStateEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RecordAttack(CommanderFogOfWarComponent commanderFowComponent, Entity<Sim> attacker, Real revealAttackDuration, Entity<Sim> target)
        {
            var attackRecords = commanderFowComponent.AttackRecords;
            
            // The new record is reserved before the search, so on every path it is either stored
            // or released back to the pool.
            var record = ReserveAttackRecord(attacker, revealAttackDuration);
            record.Target = target;

            int attackRecordCount = attackRecords.Count;
            for (int i = 0; i < attackRecordCount; ++i)
            {
                var existingRecord = attackRecords[i];

                if (existingRecord.Attacker != attacker)
                {
                    continue;
                }

                // For a repeat attacker, the longer reveal time wins and the other record goes
                // back to the pool. There is at most one record per attacker.
                if (revealAttackDuration > existingRecord.Reveal)
                {
                    ReleaseAttackRecord(existingRecord);
                    attackRecords[i] = record;
                }
                else
                {
                    existingRecord.Target = target;
                    ReleaseAttackRecord(record);
                }

                return;
            }

            // Reserve this record until we're done with it
            attackRecords.Add(record);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AttackRecord ReserveAttackRecord(Entity<Sim> attacker, Real duration)
        {
            var attackRecord = mAttackRecordPool.Reserve();
            attackRecord.Attacker = attacker;
            attackRecord.Reveal = duration;
            // Every pooled record is marked as needing a commander component when reserved.
            attackRecord.IsCommanderComponentRequired = true;

            return attackRecord;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseAttackRecord(AttackRecord attackRecord)
        {
            mAttackRecordPool.Release(attackRecord);
        }

        //--------------------------------------------------------------------------
        //-- IUse<Service> Methods                                                --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<SightChecker>.Bind(SightChecker service)
        {
            mSightChecker = service;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<SightChecker>.Unbind(SightChecker service)
        {
            mSightChecker = null;
        }
    }
}
