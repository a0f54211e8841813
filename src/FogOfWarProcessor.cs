using System;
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
using Log = Carbon.Utilities.Log;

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
        private readonly Real mDeltaTime;

        private static readonly Name sAttackRecordsLabel;
        private static readonly Name sLastSeenByCountLabel;
        private static readonly Name sCommanderSpotMapLabel;

        /// <summary>
        /// Set by the IUse bind callbacks after RegisterUser in OnInitialize, and cleared again on
        /// unbind.
        /// </summary>
        private GameAttributes mGameAttributes;
        private SightChecker mSightChecker;
        private readonly Collection<Entity<Sim>> mCommanders;
        private IEventBroadcaster mEventBroadcaster;
        private StackPool<AttackRecord> mAttackRecordPool;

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
            // The broadcaster must be reserved before any AddListener call below, and it is
            // released only after every listener is removed in OnShutdown.
            entityProcess.Services.Reserve(ref mEventBroadcaster);

            entityProcess.Services.Get<GameAttributes>().RegisterUser<FogOfWarProcessor>();
            entityProcess.Services.Get<SightChecker>().RegisterUser<FogOfWarProcessor>();

            // Listeners are removed in OnShutdown with the same keys; a key mismatch there would
            // leave a stale handler on the broadcaster.
            mEventBroadcaster.AddListener<CommanderCreatedEvent<Sim>>(CommanderCreatedEvent<Sim>.GetGlobalListenerIndex(), OnCommanderCreatedEvent);
            mEventBroadcaster.AddListener<FogOfWarComponentAttachedEvent>(OnFogOfWarComponentAttachedEvent);
            mEventBroadcaster.AddListener<EntityLifetimeStageEvent<Sim>>(FogOfWarComponent.ComponentGuid, OnEntityLifetimeStageEvent);
            mEventBroadcaster.AddListener<HitEvent>(OnHitEvent);
            mEventBroadcaster.AddListener<BuffCalculatedEvent<Sim>>(BuffCalculatedEvent<Sim>.GetGlobalListenerIndex(), OnBuffCalculatedEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Services.Get<GameAttributes>().UnregisterUser<FogOfWarProcessor>();
            entityProcess.Services.Get<SightChecker>().UnregisterUser<FogOfWarProcessor>();

            mEventBroadcaster.RemoveListener<CommanderCreatedEvent<Sim>>(CommanderCreatedEvent<Sim>.GetGlobalListenerIndex(), OnCommanderCreatedEvent);
            mEventBroadcaster.RemoveListener<FogOfWarComponentAttachedEvent>(OnFogOfWarComponentAttachedEvent);
            mEventBroadcaster.RemoveListener<EntityLifetimeStageEvent<Sim>>(FogOfWarComponent.ComponentGuid, OnEntityLifetimeStageEvent);
            mEventBroadcaster.RemoveListener<HitEvent>(OnHitEvent);
            mEventBroadcaster.RemoveListener<BuffCalculatedEvent<Sim>>(BuffCalculatedEvent<Sim>.GetGlobalListenerIndex(), OnBuffCalculatedEvent);

            // Release comes after the RemoveListener calls because they still use
            // mEventBroadcaster.
            entityProcess.Services.Release(ref mEventBroadcaster);

            mAttackRecordPool = null;

            base.OnShutdown(entityProcess);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The cast assumes this processor only ever runs on a MutableEntityProcess; any other
            // process type throws here.
            var mutableEntityProcess = (MutableEntityProcess<Sim, SimCreationPayload>)entityProcess;

            // Outside of gameplay no sight checks run and spot maps and flags keep their previous
            // values.
            if (mutableEntityProcess.GlobalGameState != GlobalGameState.GlobalGamePlay)
            {
                return;
            }

            // Physics checks are bracketed by the last processed time and the current time, so
            // they must begin before any QueryCommanderSight call this tick.
            mSightChecker.BeginPhysicsChecks(mutableEntityProcess.CurrentTimeLastProcessed, mutableEntityProcess.CurrentTime);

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
            var spottables = entityProcess.Registry.GetRegisteredEntities(CommonEntityRegistries.sSpottables);
            // Per spottable the order is fixed: shift maps, default state, reveal attackers, flag
            // update, detect, then post events. DetectSpottable relies on NeedsToBeSpotted having
            // been set just before it.
            for (int spottableIndex = 0; spottableIndex < spottables.Count; ++spottableIndex)
            {
                var spottableEntity = spottables[spottableIndex];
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
                var fowComponent = spottableEntity.GetComponent<FogOfWarComponent>();
                // fowFlags is a local copy; the changes below take effect only through
                // SetFowFlags, and they overwrite any flag change made by RevealAttackers in
                // between.
                var fowFlags = fowComponent.FowFlags;

                if (fowFlags.IsBitSet((int)FowFlags.BeingAttacked))
                {
                    RevealAttackers(spottableEntity, consistencyRecord);
                }

                // If we haven't done anything to see if we can find it, don't let the entity 
                // persist data from the previous time step
                if (fowFlags.IsBitSet((int)FowFlags.HaveBeenSpotted))
                {
                    // HaveBeenSpotted is cleared every tick, so a unit stays spotted only if it is
                    // seen again or its last observers are reused.
                    fowFlags &= ~(short)FowFlags.HaveBeenSpotted;
                    if (fowFlags.IsBitSet((int)FowFlags.SeenThisTimeStep) == false)
                    {
                        // Observers are reused only when the unit was spotted but not freshly seen
                        // this tick.
                        ReuseLastObservers(spottableEntity);
                    }
                }

                // Set the entity back to track spots
                fowFlags |= (short)FowFlags.NeedsToBeSpotted;
                fowComponent.SetFowFlags(fowFlags);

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
        private static void ShiftSpotMaps(Entity<Sim> entity)
        {
            // A spottable with no commander list has no spot maps to age.
            var commanders = entity.GetComponent<FogOfWarComponent>().Commanders;
            if(commanders == null)
            {
                return;
            }

            for (int commanderIndex = 0; commanderIndex < commanders.Count; ++commanderIndex)
            {
                var commanderEntity = commanders[commanderIndex].Key;
                var commanderComponent = commanderEntity.GetComponent<CommanderFogOfWarComponent>();
                var spotMap = (LabeledBitField32)commanderComponent.GetLabeledField(sCommanderSpotMapLabel);

                // Shifting by SpotState.Count moves last tick's state out of the low bits, which
                // ResetField(0) then clears for the new state.
                spotMap.ShiftLeft((int)SpotState.Count);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TickAttackRecords(Entity<Sim> commander)
        {
            var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
            var attackRecords = (Collection<AttackRecord>)commanderComponent.GetLabeledField(sAttackRecordsLabel);

            // Records whose reveal time runs out are returned to the pool and removed. The index
            // is stepped back so the element moved into slot i is not skipped.
            for (int attackRecordIndex = 0; attackRecordIndex < attackRecords.Count; ++attackRecordIndex)
            {
                var attackRecord = attackRecords[attackRecordIndex];

                // Reveal counts down by the fixed delta time. For example, 1.0 with a delta of
                // 0.25 expires on the fourth tick.
                attackRecord.Reveal -= mDeltaTime;
                if (attackRecord.Reveal.Value <= 0)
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

            // Unlike ShiftSpotMaps, this does not check Commanders for null; it assumes the list
            // exists.
            for (int i = 0; i < fowComponent.Commanders.Count; ++i)
            {
                var commander = fowComponent.Commanders[i].Key;
                var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
                var spotMap = (LabeledBitField32)commanderComponent.GetLabeledField(sCommanderSpotMapLabel);
                spotMap.ResetField(0);

                // The spot state is taken from a bit range of FowFlags: shift by
                // SpotStateBeginIndex, then mask with SpotStateMask.
                var spotState = (SpotState)(((fowComponent.FowFlags >> (int)FowFlags.SpotStateBeginIndex) & FowFlags.SpotStateMask));

                // When promotion succeeds it has already written the state, so the Unknown default
                // is skipped.
                if (AttemptSpotStatePromotion(fowComponent, spotState, commander))
                {
                    continue;
                }

                // By default just reset the SpotStateBeginIndex
                spotMap.OrBits(0, (int)SpotState.Unknown);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RevealAttackers(Entity<Sim> commander, IConsistencyRecord consistencyRecord)
        {
            var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
            var spottableFow = commander.GetComponent<FogOfWarComponent>();
            // This keeps the largest reveal time seen so far across all records; 0 means nothing
            // reveals the unit.
            uint assetRevTime = 0;

            var attackRecords = (Collection<AttackRecord>)commanderComponent.GetLabeledField(sAttackRecordsLabel);

            // Iterate all the attackers and see if they're in range and if they see this unit
            for (int i = 0; i < attackRecords.Count; ++i)
            {
                var attackRecord = attackRecords[i];
                var attackInScope = attackRecord.Attacker;

                // Throw out re-attackers with no commander or destroyed (we don't care if they can see us anymore)
                if(attackInScope == null || attackInScope.Destroyed || attackInScope.LifetimeStage == AssetCreationEvent<Sim>.GetEventIndex())
                {
                    ReleaseAttackRecord(attackRecord);

                    attackRecords.RemoveAt(i);
                    --i;
                    continue;
                }

                // If it's a commander, just reveal
                BeamWeaponComponent beamWeapon;
                // A beam weapon's reveal time wins only if it is larger than the current maximum.
                // Otherwise the record falls through to the attack behavior check.
                if(attackInScope.HasComponent<BeamWeaponComponent>() == true && (beamWeapon = attackInScope.GetComponent<BeamWeaponComponent>()).AssetRevTime > assetRevTime)
                {
                    assetRevTime = beamWeapon.AssetRevTime;
                    continue;
                }

                // Get the reveal attributes of the attacker
                var revealAttributes = attackInScope.GetComponent<AttackBehaviorComponent>();
                var revealParams = revealAttributes.Params;
                // Invalid reveal params skip the sight query and the attacker's reveal time is
                // applied unconditionally.
                if(revealParams.IsValid())
                {
                    var revealPos3D = revealParams.RevealPos3D(attackInScope);
                    var revealPos = new Vec2(revealPos3D.x, revealPos3D.y);
                    // The reveal check drops the Z coordinate and tests a 2D circle around the
                    // reveal position.
                    var revealStruct = new Circle(revealPos, revealParams.RevealRadius);

                    var result = QueryCommanderSight(commander, revealStruct, spottableFow);

                    if (result.Success == false)
                    {
                        continue;
                    }
                }

                // This overwrites the running value instead of taking the maximum, so a later
                // record can lower it.
                assetRevTime = revealAttributes.AssetRevealTime;
            }

            // Ok store update the asset rev time
            spottableFow.AssetRevTime = assetRevTime;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReuseLastObservers(Entity<Sim> spottable)
        {
            var fowComponent = spottable.GetComponent<FogOfWarComponent>();

            // See if we could reuse our last known observers
            var lastSeenByCount = (uint)fowComponent.GetLabeledField(sLastSeenByCountLabel);
            for (int i = 0; i < lastSeenByCount; ++i)
            {
                var commander = fowComponent.Commanders[i].Key;
                var observer = (Observer<Sim>)fowComponent.GetLabeledField((uint)i);

                // Don't reuse this observer if the observer is dead
                if(ObserverCanBeReused(observer.Entity) == false)
                {
                    continue;
                }

                var spottableFow = spottable.GetComponent<FogOfWarComponent>();
                // The observer's square sight rect is turned into a circle with a radius of half
                // its width. For example, a width of 10 gives a radius of 5.
                var circle = new Circle(observer.SightRect.Center, observer.SightRect.Size.X / 2);

                var querySuccess = QueryCommanderSight(commander, circle, spottableFow).Success;
                if (querySuccess == false)
                {
                    continue;
                }

                spottableFow.SetSpotStateFlags(SpotState.Recognized);

                // We still want to get a new time we check again
                spottableFow.FowFlags = CommonUtilities.UnsetBit(spottableFow.FowFlags, FowFlags.IsNextObserver);

                // Set have spot flags to true
                spottableFow.FowFlags = CommonUtilities.SetBit(spottableFow.FowFlags, FowFlags.HaveBeenSpotted);

                // Post spotted event
                PostInitialEvents(spottable);

                // The first observer that still sees the unit is enough; the remaining ones are
                // not queried.
                break;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetectSpottable(Entity<Sim> spottable, IConsistencyRecord consistencyRecord)
        {
            var fowComponent = spottable.GetComponent<FogOfWarComponent>();

            // Detection runs only for units not already spotted this tick and flagged as needing a
            // spot check.
            if (fowComponent.FowFlags.IsBitSet((int)FowFlags.HaveBeenSpotted) == true || 
                fowComponent.FowFlags.IsBitSet((int)FowFlags.NeedsToBeSpotted) == false)
            {
                // Once we've been spotted don't run spot checks
                return;
            }

            // A minimum-radius circle around the unit's position stands in for its footprint in
            // sight queries.
            var circle = new Circle(spottable.Position, CommonUtilities.kSpottableMinimumRadius);

            // We iterate over all commanders and check one by one
            for (int commanderIndex = 0; commanderIndex < fowComponent.Commanders.Count; ++commanderIndex)
            {
                var commanderEntity = fowComponent.Commanders[commanderIndex].Key;

                // If we're already being tracked check for telemetry data for consistency
                bool isRecorded = fowComponent.IsCommanderRecorded(commanderEntity);

                // Don't check again if we're already being checked
                if (isRecorded == true)
                {
                    continue;
                }

                var querySuccess = QueryCommanderSight(commanderEntity, circle, fowComponent).Success;

                // Do what we need if we could not spot it
                if (querySuccess == false)
                {
                    continue;
                }

                // This commander can see us, commit data
                fowComponent.SetSpotStateFlags(SpotState.Recognized);
                int flags = fowComponent.FowFlags;
                // The flags are combined in an int and then narrowed back to short, so every flag
                // bit index must stay below 15.
                flags |= (1 << (int)FowFlags.SeenThisTimeStep);

                // We're spotted so set flag
                flags |= (1 << (int)FowFlags.HaveBeenSpotted);

                // Update with calculated flags
                fowComponent.FowFlags = (short)flags;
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

            if (fowComponent.FowFlags.IsBitSet((int)FowFlags.HaveBeenSpotted) == false)
            {
                return;
            }

            // Units that ignore fog of war are resolved against the enemy commanders registry, all
            // others against all commanders.
            var key = fowComponent.IgnoreFOW == true ? CommonEntityRegistries.sEnemyCommanders : CommonEntityRegistries.sCommanders;
            var commanders = spottable.EntityEnvironment.GetRegisteredEntities(key);

            uint lastSeenByCount = 0;

            // Go through all the entities that are referenced as not seen
            for (int i = 0; i < fowComponent.Commanders.Count; ++i)
            {
                var spotState = fowComponent.GetSpotState(i);
                var flags = fowComponent.FowFlags;
                var stateFlags = SpotStateHelpers.LastSpotStateToFlags(spotState);
                // didChange is read from a snapshot of the flags taken before this iteration
                // writes to them.
                var didChange = (flags & (1 << (int)FowFlags.SpotStateHaveChanged)) == (1 << (int)FowFlags.SpotStateHaveChanged);
                var shouldNotify = fowComponent.ShouldNotify;
                var alertState = (flags >> (int)FowFlags.AlertStateBeginIndex) & FowFlags.AlertStateMask;

                // Check the spot state
                if (stateFlags != 0)
                {
                    alertState = CommonUtilities.SetBit(alertState, stateFlags);
                }

                // We've been unclaimed
                if (i >= 0xFF)
                {
                    shouldNotify = false;
                }

                // If we can no longer alert the user, don't track SpotState changes
                if (shouldNotify == false)
                {
                    alertState = 0;
                }

                // Save last seen na me
                if(i == lastSeenByCount)
                {
                    ++lastSeenByCount;

                    fowComponent.SetSharedField((uint)i, fowComponent.Commanders[i]);
                }

                // Save alert state
                flags &= ~(FowFlags.AlertStateMask << (int)FowFlags.AlertStateBeginIndex) & short.MaxValue;
                fowComponent.FowFlags = (short)(flags | ((alertState & FowFlags.AlertStateMask) << (int)FowFlags.AlertStateBeginIndex));

                // Generate Event
                if(didChange == false)
                {
                    continue;
                }

                // Clear spot state changed flag so that the event listener doesn't rebroadcast the event back to us
                fowComponent.FowFlags &= (short)~FowFlags.SpotStateHaveChanged & short.MaxValue;

                var spotStateEvent = FlashSpotStateEvent.GetEvent(fowComponent, spotState);
                spottable.EntityEnvironment.Broadcaster.Broadcast(spotStateEvent);
            }

            // We no longer see any entities so clear LastSeenByCount
            if(fowComponent.FowFlags.IsBitSet((int)FowFlags.SeenThisTimeStep) == false)
            {
                // A unit not seen this tick stores zero, so ReuseLastObservers will find no
                // candidates next tick.
                lastSeenByCount = 0;
            }

            // Narrowed to a byte; counts above 255 would wrap.
            fowComponent.SetSharedField(sLastSeenByCountLabel, (byte)lastSeenByCount);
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
            mCommanders.Add(ev.GetCommander());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFogOfWarComponentAttachedEvent(FogOfWarComponentAttachedEvent ev)
        {
            // Spot events are posted on every side, but the commander fog component is added only
            // on the server.
            mPostSpotStateEventIfNeededDelegate(ev.Entity, ev.ConsistencyRecord);

            if(ev.Entity.EntityEnvironment.IsServer == false)
            {
                return;
            }

            AddCommanderFogOfWarComponent(ev.Entity);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            AssetLifetimeStage.Stage simulationStage;

            if (ev.Entity == null || ev.Entity.EntityEnvironment == null)
            {
                return;
            }

            var fowComponent = ev.Entity.GetComponent<FogOfWarComponent>();
            if (fowComponent == null)
            {
                return;
            }

            // If this entity was not registered to the player remove it's reference
            var alertState = (fowComponent.FowFlags >> (int)FowFlags.AlertStateBeginIndex) & FowFlags.AlertStateMask;
            // Units with no alert state were never tracked for the player, so there is nothing to
            // update.
            if (alertState == 0)
            {
                return;
            }

            // We're shutting down
            if (AssetLifetimeStage.SimulationStage(ev.Stage, out simulationStage) == false || simulationStage != AssetLifetimeStage.Stage.Destroyed)
            {
                // Make sure we're still valid
                var shouldNotify = fowComponent.HasFlags(FowFlags.ShouldNotify);
                if (shouldNotify == false)
                {
                    return;
                }

                PostSpotStateEventIfNeeded(ev.Entity);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHitEvent(HitEvent ev)
        {
            Entity<Sim> attacker;

            // Check to see if we have a valid weapon attacker
            if (ev.WeaponId == 0 || ev.Entity == null || ev.Entity.Destroyed == true || ev.EntityEnvironment == null ||
                ev.EntityEnvironment.TryGetEntityFromID(ev.WeaponId, out attacker) == false)
            {
                if (ev.EntityEnvironment != null && ev.EntityEnvironment.IsServer == false)
                {
                    FOWLog.Trace(LogMask.FogOfWar, "HitEvent did not resolve to a valid victim ({0}) or attacker ({1}).", ev.EntityId, ev.WeaponId);
                }

                return;
            }

            // Attackers without an AttackBehaviorComponent get a reveal duration of 0.
            var revealDuration = GetRevealAttackDuration(attacker);

            // Loop over each commander and get the fowComponent, if that commander is allied with this entity don't don't continue
            for (int i = 0; i < ev.Entity.LockCount; ++i)
            {
                var lock_ = ev.Entity.GetLock(i);
                var lockComponent = lock_.GetComponent<LockComponent>();

                // Only works on locks we've hit
                if (lockComponent.HasFlag(LockComponent.Flags.HasBeenHit) == false)
                {
                    continue;
                }

                var commander = lockComponent.GameUnit;
                if (commander.IsLive == false)
                {
                    continue;
                }

                // Allies already know about this unit
                if (commander.HasFriendlyRelationship(attacker))
                {
                    continue;
                }

                FOWLog.Debug(LogMask.FogOfWar, "Record Attack ({0},{1},{2})", commander.Entity.EntityId, ev.Entity.EntityId, attacker.EntityId);

                // Record attack for this commander
                var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();
                if (commanderComponent != null)
                {
                    RecordAttack(commanderComponent, attacker, revealDuration);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuffCalculatedEvent(BuffCalculatedEvent<Sim> ev)
        {
            try
            {
                // Only real changes to the Ignore_FOW attribute are handled.
                if (ev.Attribute != mGameAttributes.Ignore_FOW_Key || ev.NewValue == ev.OldValue)
                {
                    return;
                }

                var entity = ev.Entity;

                if (entity == null || entity.Destroyed == true || 
                    EntityIsCapturable(entity) == false || !entity.ValidActor)
                {
                    return;
                }

                var fowComponent = entity.GetComponent<FogOfWarComponent>();
                if(ev.NewValue.ATF_Boolean == true)
                {
                    fowComponent.SetFowFlags(fowComponent.FowFlags | (short)FowFlags.IgnoreFOW);
                }
                else
                {
                    fowComponent.SetFowFlags(fowComponent.FowFlags & ~(short)FowFlags.IgnoreFOW);
                }

                // Initial events are posted before HaveBeenSpotted is cleared and the change is
                // forced. The Unknown event then tells listeners to recompute.
                PostInitialEvents(entity);

                // FowFlags.Mask keeps the result within the valid flag bits before narrowing to
                // short.
                fowComponent.FowFlags = (short)((fowComponent.FowFlags & ~FowFlags.HaveBeenSpotted) & FowFlags.Mask);
                fowComponent.FowFlags = (short)((fowComponent.FowFlags | (short)FowFlags.SpotStateHaveChanged) & FowFlags.Mask);
                entity.EntityEnvironment.Broadcaster.Broadcast(FlashSpotStateEvent.GetEvent(fowComponent, SpotState.Unknown));
            }
            catch (Exception ex)
            {
                FOWLog.Error("Exception thrown in ATFBuffCalculatedEvent: EntityId[{0}]", ex, ev.Entity != null ? ev.Entity.EntityId.ToString() : "<NULL>");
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
            var commanderComponent = commanderEntity.GetOrAddComponent<CommanderFogOfWarComponent>();
            commanderComponent.Reset();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real GetRevealAttackDuration(Entity<Sim> entity)
        {
            Real duration;

            if (entity.HasComponent<AttackBehaviorComponent>())
            {
                duration = entity.GetComponent<AttackBehaviorComponent>().AssetRevealTime;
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
            // An entity counts as suspended if it is destroyed, shutting down, locked, has no
            // unit, or its unit is not in the normal network state.
            return (entity.Destroyed || entity.IsShutdown == true || entity.IsShutdownStarted == true || entity.IsAssetShutdown == true
                    || entity.PlayState == GameplayState.Shutdown || entity.Locked == true || entity.Unit == null
                    || entity.Unit.NetworkStatus != NetEntityState.Normal);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool EntityIsCapturable(Entity<Sim> entity)
        {
            // if not active, then just assume it's not capturable
            if (entity.ValidActor == false)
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
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ObserverCanBeReused(Entity<Sim> observer)
        {
            return (observer != null && observer.Destroyed == false);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CommanderSightResult<Sim> QueryCommanderSight(Entity<Sim> observingCommander, Circle circle, FogOfWarComponent spottableFow)
        {
            // Find each observer within the visible range
            var observersWithin = observingCommander.QueryObservingSources(circle, spottableFow);

            // Found no streamed observers
            if (observersWithin.Count == 0)
            {
                return default(CommanderSightResult<Sim>);
            }

            return mSightChecker.QueryObservingSources(observersWithin, circle, spottableFow);
        }
        // Reset Depending on where you are in the spotstate
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AttemptSpotStatePromotion(FogOfWarComponent fowComponent, SpotState spotState, Entity<Sim> commander)
        {
            if (spotState == SpotState.Recognized)
            {
                // If we're already resolved to recognized, just reset
                fowComponent.SetSpotStateFlags(spotState);

                // We still want to have the entity transition between observer to observer
                fowComponent.FowFlags = CommonUtilities.SetBit(fowComponent.FowFlags, FowFlags.IsNextObserver);

                return true;
            }

            // We've seen this unit and are gaining further resolution unless we've seen it this time step
            if (spotState != SpotState.Unknown && !(fowComponent.FowFlags.IsBitSet((int)FowFlags.SeenThisTimeStep)))
            {
                // Subtract one from state
                fowComponent.SetSpotStateFlags(spotState - 1);

                // We still want to have the entity transition between observer to observer
                fowComponent.FowFlags = CommonUtilities.SetBit(fowComponent.FowFlags, (int)FowFlags.IsNextObserver);

                return true;
            }

            // We ticked all the way down, reset to unknown
            fowComponent.SetSpotStateFlags(SpotState.Unknown);

            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PostInitialEvents(Entity<Sim> spottable)
        {
            // Post Observed event if we haven't already
            var spottableFOW = spottable.GetComponent<FogOfWarComponent>();
            var commanderCount = spottableFOW.Commanders.Count;
            for (int commanderIndex = 0; commanderIndex < commanderCount; ++commanderIndex)
            {
                var commander = spottableFOW.Commanders[commanderIndex].Key;
                var commanderComponent = commander.GetComponent<CommanderFogOfWarComponent>();

                if (commanderComponent == null)
                {
                    continue;
                }

                // Only generate the last seen event once
                if (spottableFOW.HasLastSeenEventBeenGenerated == false)
                {
                    var lastSeen = ObservedLastSeenEvent.GetEvent(spottableFOW, commander, spottable.Position);
                    spottable.EntityEnvironment.Broadcaster.Broadcast(lastSeen);
                }

                // Set have been spotted for this client
                spottableFOW.SetCommanderSpotState(commanderIndex, SpotState.Recognized);
            }

            // Set the LastSeenEventFlag at the end if it wasn't set already
            spottableFOW.HasLastSeenEventBeenGenerated = true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RecordAttack(CommanderFogOfWarComponent commanderFowComponent, Entity<Sim> attacker, Real revealAttackDuration)
        {
            Collection<AttackRecord> attackRecords;
            // Commanders without an attack record list skip recording entirely.
            if(commanderFowComponent.TryGetLabeledField(sAttackRecordsLabel, out attackRecords) == false)
            {
                return;
            }
            
            // The new record is reserved before the search, so on every path it is either stored
            // or released back to the pool.
            var record = ReserveAttackRecord(attacker, revealAttackDuration);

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
