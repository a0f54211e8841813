using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Data;
using Carbon.Attributes;
using Carbon.Simulation.Data;
using System.Diagnostics;

namespace Carbon.Simulation
{
    /// <summary>
    /// Runs every weapon's state machine each tick: a weapon whose target (from its targeting
    /// state machine's candidates) is in range ejects rounds at the rate of its windup, burst,
    /// cooldown and reload; each round hits at once as a WeaponHitEvent (the hit processor applies
    /// it to the target's vitals) or, for a weapon with a projectile, launches a projectile that
    /// hits on arrival.
    /// </summary>
    public partial class WeaponsProcessor : SimProcessorBase,
        IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters>,
        IUse<PoolConfigProvider>
    {
        private const int kActionTriggerContextPoolSize = 2400;
        private const int kActionTriggerContextPoolGrowth = 10;

        /// <summary>
        /// A weapon passes through at most this many states in one tick (e.g. idle, windup of no
        /// time, eject round, cooldown).
        /// </summary>
        private const int kMaxStateTransitionsPerTick = 8;

        private static readonly Name sCurrentStateLabel = new Name("CurrentState");
        private static readonly Name sTargetLabel = new Name("Target");

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private Real mDeltaTime;
        private readonly Carbon.Core.Collections.Collection<GroupWeaponTriggersEvent.WeaponTriggerEventEntry> mTriggeredEvents = new Carbon.Core.Collections.Collection<GroupWeaponTriggersEvent.WeaponTriggerEventEntry>();
        private readonly StackPool<WeaponActionTriggerContext> mActionTriggerContextPool;
        /// <summary>
        /// Only this processor draws from this generator, so scatter depends on the order of calls
        /// on it.
        /// </summary>
        private readonly Carbon.Core.Numerics.Q64.Random mRNG = new Carbon.Core.Numerics.Q64.Random();

        /// <summary>
        /// Expected upper bound on weapon hits per frame.
        /// </summary>
        public const int kMaxExpectedWeaponHitEventsPerFrame = 800;

        /// <summary>
        /// The hits of this frame, reported together to the host once the weapons are processed.
        /// </summary>
        private readonly Carbon.Core.Collections.Collection<WeaponHitEventRecord> mHitRecords = new Carbon.Core.Collections.Collection<WeaponHitEventRecord>(kMaxExpectedWeaponHitEventsPerFrame);

        private PoolManager mWeaponStatePools;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessWeaponDelegate;

        public WeaponsProcessor()
            : base(SimProfilerCategory.Other, nameof(WeaponsProcessor))
        {
            mActionTriggerContextPool = new StackPool<WeaponActionTriggerContext>(kActionTriggerContextPoolSize, kActionTriggerContextPoolGrowth);
            mProcessWeaponDelegate = ProcessWeapon;
        }

        /// <summary>
        /// Service binding; Unbind below clears the reference only when it is the same instance
        /// that was bound.
        /// </summary>
        void Carbon.Core.Services.IUse<Carbon.Attributes.PoolConfigProvider>.Bind(Carbon.Attributes.PoolConfigProvider service)
        {
            mPoolConfigProvider = service;
        }

        void IUse<Carbon.Attributes.PoolConfigProvider>.Unbind(Carbon.Attributes.PoolConfigProvider service)
        {
            if (mPoolConfigProvider == service)
            {
                mPoolConfigProvider = null;
            }
        }

        private Carbon.Attributes.PoolConfigProvider mPoolConfigProvider;


        /// <summary>
        /// Registers the handlers after the weapon component pools are initialised; the handlers
        /// are removed on shutdown.
        /// </summary>
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;

            // The weapons, their holders' arrays and targeting requests come from these pools.
            Weapon.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            WeaponEntityArray<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            WeaponTargetingRequestComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            mWeaponStatePools = entityProcess.ComponentPools;

            // The attack orders' goals come from their pools; the latest pools serve every
            // simulation in the process, so they are not shut down with it.
            AttackGoal.InitializePool();
            AttackMoveGoal.InitializePool();

            entityProcess.AddHandler<EntitySuspensionStateChangedEvent<Sim>>(EntitySuspensionStateChangedEventHandler);
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.AddHandler<WeaponComponentAttachedEvent>(WeaponComponentAttachedEventHandler);
            entityProcess.AddHandler<WeaponFiredShotEvent>(WeaponFiredShotEventHandler);
            entityProcess.AddHandler<WeaponToggleRequestEvent>(WeaponToggleRequestEventHandler);
            entityProcess.AddHandler<WeaponToggledEvent<Sim>>(WeaponToggledEventHandler);
            entityProcess.AddHandler<TargetCandidatesChangedEvent>(TargetCandidatesChangedEventHandler);
            entityProcess.AddHandler<EntitiesKilledEvent>(EntitiesKilledEventHandler);
            entityProcess.AddHandler<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);
            entityProcess.AddHandler<WeaponBurstBeginEvent>(WeaponBurstBeginEventHandler);
            entityProcess.AddHandler<WeaponBurstEndEvent>(WeaponBurstEndEventHandler);
            entityProcess.AddHandler<WeaponBurstEndingEvent>(WeaponBurstEndingEventHandler);
            entityProcess.AddHandler<WeaponBurstGraceBeginEvent>(WeaponBurstGraceBeginEventHandler);
            entityProcess.AddHandler<WeaponBurstGraceEndEvent>(WeaponBurstGraceEndEventHandler);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EntitySuspensionStateChangedEvent<Sim>>(EntitySuspensionStateChangedEventHandler);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.RemoveHandler<WeaponComponentAttachedEvent>(WeaponComponentAttachedEventHandler);
            entityProcess.RemoveHandler<WeaponFiredShotEvent>(WeaponFiredShotEventHandler);
            entityProcess.RemoveHandler<WeaponToggleRequestEvent>(WeaponToggleRequestEventHandler);
            entityProcess.RemoveHandler<WeaponToggledEvent<Sim>>(WeaponToggledEventHandler);
            entityProcess.RemoveHandler<TargetCandidatesChangedEvent>(TargetCandidatesChangedEventHandler);
            entityProcess.RemoveHandler<EntitiesKilledEvent>(EntitiesKilledEventHandler);
            entityProcess.RemoveHandler<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);
            entityProcess.RemoveHandler<WeaponBurstBeginEvent>(WeaponBurstBeginEventHandler);
            entityProcess.RemoveHandler<WeaponBurstEndEvent>(WeaponBurstEndEventHandler);
            entityProcess.RemoveHandler<WeaponBurstEndingEvent>(WeaponBurstEndingEventHandler);
            entityProcess.RemoveHandler<WeaponBurstGraceBeginEvent>(WeaponBurstGraceBeginEventHandler);
            entityProcess.RemoveHandler<WeaponBurstGraceEndEvent>(WeaponBurstGraceEndEventHandler);

            mTriggeredEvents.Clear();
            mHitRecords.Clear();
            mWeaponStatePools = null;
            mEntityProcess = null;
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Target fetching is run on the independent targeting processor. After it fetches new
            // targets for weapons, it posts a TargetCandidatesChangedEvent.
            // On this event, WeaponsProcessor changes the weapon's target and re-evaluates the
            // leading weapon of its holder; each tick then decides, from the weapon's state,
            // whether to start a burst, continue bursting the current target, or end the burst.
            // A changed target is posted as a WeaponTargetChangedEvent for all other systems to
            // receive. This allows weapon processing to operate independently from core logic
            // i.e., whether or not the weapon decides to pick a new target.

            // Queued trigger events are drained before weapons are processed, so actions see the
            // trigger state set during the previous frame.
            if (mTriggeredEvents.Count > 0)
            {
                entityProcess.Post(GroupWeaponTriggersEvent.GetEvent(new Carbon.Core.Collections.Collection<GroupWeaponTriggersEvent.WeaponTriggerEventEntry>(mTriggeredEvents)));
            }

            GroupWeaponTriggersEvent.WeaponTriggerEventEntry eventEntry;
            while (mTriggeredEvents.Count > 0)
            {
                eventEntry = mTriggeredEvents[0];
                var triggeringWeapon = eventEntry.WeaponEntity.GetComponent<Weapon>();
                if (triggeringWeapon != null)
                {
                    TriggerWeaponEventResponse(eventEntry.WeaponEntity, triggeringWeapon, eventEntry.EventID);
                }
                // Entries are always taken from index 0 to keep queue order; removing from the
                // front makes draining cost grow with the square of the count.
                mTriggeredEvents.RemoveAtUnsafe(0);
            }

            // The weapons are listed before processing, so a weapon made while processing waits
            // for the next frame.
            var weapons = new Carbon.Core.Collections.Collection<Entity<Sim>>();
            foreach (var entity in entityProcess.EntitySystem.Query().HasAll<Weapon>())
            {
                weapons.Add(entity);
            }

            for (int i = 0; i < weapons.Count; i++)
            {
                var entity = weapons[i];
                // Might be removed willingly or unwillingly
                if (entity == Entity<Sim>.None || !entity.IsAlive)
                    continue;

                // Each weapon is ticked once per frame with a fixed mDeltaTime.
                mProcessWeaponDelegate(entity, consistencyRecord);
            }

            // The frame's hits go to the host together.
            if (mHitRecords.Count > 0)
            {
                entityProcess.Post(WeaponHitRecordsEvent.GetEvent(mHitRecords));
                mHitRecords.Clear();
            }
        }

        /// <summary>
        /// Per-frame tick: death and suspension of the holder, whether the weapon can fire at its
        /// target, then the weapon's states until one stays for the rest of the tick.
        /// </summary>
        private void ProcessWeapon(Entity<Sim> weaponEntity, IConsistencyRecord consistencyRecord)
        {
            var weapon = weaponEntity.GetComponent<Weapon>();
            if (weapon == null || weapon.CurrentState == null)
                return;

            // A weapon whose holder is dead fires no more; it goes with its holder.
            var weaponHolder = weapon.HolderEntity;
            if (weaponHolder != Entity<Sim>.None && (!weaponHolder.IsAlive || VitalsProcessor.IsFlaggedForDeletion(weaponHolder)))
                return;

            // Don't do anything if this is being destroyed
            if (VitalsProcessor.IsFlaggedForDeletion(weaponEntity))
                return;

            // Suspended entity, don't do anything
            if (weaponEntity.Has<SuspendedFlag>() || weaponHolder.Has<SuspendedFlag>())
                return;

            weapon.EventBroadcaster = mEntityProcess;
            weapon.EjectRequested = CanFireAtTarget(weaponEntity, weapon);

            // A weapon without a target may no longer lead its holder's weapons.
            if (!weapon.Target.TargetIsValid)
            {
                // Losing the target triggers a leader re-evaluation for the holder's whole
                // array.
                if (weaponHolder.TryGetComponent(out WeaponEntityArray<Sim> weaponEntityArray))
                {
                    EvaluateLeadingWeaponForWeaponHolder(weaponHolder, weaponEntityArray);
                }
            }

            var payload = new WeaponStatePayload(weapon, mEntityProcess, mWeaponStatePools, mDeltaTime);

            // The tick's time is spent by the first state; a state entered during the tick starts
            // counting from the next one.
            // Will also fire Burst End events based on which state they're in, and their context
            weapon.ProcessorTimeRemainingForTick = mDeltaTime;
            weapon.BreakProcessingForTick = false;
            for (int transition = 0; transition < kMaxStateTransitionsPerTick && !weapon.BreakProcessingForTick; ++transition)
            {
                var fromState = weapon.CurrentState;
                var toState = fromState.TickState(weaponEntity, payload, weapon.ProcessorTimeRemainingForTick);
                weapon.ProcessorTimeRemainingForTick = Real.Zero;

                // A state may set the next one itself (and then returns none).
                if (toState == null || toState == fromState)
                {
                    if (weapon.CurrentState == fromState)
                        break;
                    continue;
                }

                TransitionStates(weaponEntity, weapon, fromState, toState, payload);
            }

            consistencyRecord?.AddElement(sCurrentStateLabel, weapon.CurrentState.GetChecksum());
            consistencyRecord?.AddElement(sTargetLabel, weapon.Target.GetChecksum());
        }

        /// <summary>
        /// Whether the weapon fires now: it is enabled, holds a live target in its range, and is
        /// its holder's leading weapon when its weapons fire one at a time.
        /// </summary>
        private static bool CanFireAtTarget(Entity<Sim> weaponEntity, Weapon weapon)
        {
            var target = weapon.Target;
            if (!weapon.IsEnabled() || !target.TargetIsValid)
                return false;

            if (target.UseTargetEntity && (!target.TargetEntity.IsAlive || VitalsProcessor.IsFlaggedForDeletion(target.TargetEntity)))
                return false;

            var weaponEntityArray = weapon.HolderEntity.GetComponent<WeaponEntityArray<Sim>>();
            if (weaponEntityArray?.Attributes != null &&
                weaponEntityArray.Attributes.MultiWeaponFiringPolicy == MultiWeaponFiringPolicy.Exclusive &&
                weaponEntityArray.LeadingWeapon != Entity<Sim>.None &&
                weaponEntityArray.LeadingWeapon != weaponEntity)
                return false;

            return WeaponHelper.IsTargetInWeaponRange(weaponEntity, weapon, target);
        }

        /// <summary>
        /// Exit comes before enter, and both before the new state is set, so listeners see the old
        /// state during the exit trigger.
        /// </summary>
        private void TransitionStates(Entity<Sim> entity, Weapon weapon, WeaponStateBase fromState, WeaponStateBase toState, WeaponStatePayload payload)
        {
            fromState.Exit(entity, payload);
            QueueWeaponTrigger(entity, weapon, WeaponHelper.GetEventIDForFromWeaponState(fromState.GetType()));
            QueueWeaponTrigger(entity, weapon, WeaponHelper.GetEventIDForToWeaponState(toState.GetType()));
            weapon.CurrentState = toState;
            toState.Enter(entity, payload);

            TrackCycles(entity, weapon, toState.GetType());
        }

        /// <summary>
        /// Counts the weapon's fired bursts while it tracks cycles: a burst is done when its
        /// cooldown begins; once the target count is reached, the completed cycles are posted.
        /// </summary>
        private void TrackCycles(Entity<Sim> entity, Weapon weapon, System.Type currentStateType)
        {
            if (!weapon.TrackCycles || currentStateType != typeof(CooldownWeaponState))
                return;

            weapon.CurrentCycleCount++;

            if (weapon.CurrentCycleCount >= weapon.TargetCycleCount)
            {
                mEntityProcess.Post(WeaponCyclesCompletedEvent.GetEvent(entity));
            }
        }

        /// <summary>
        /// A suspended holder's weapons let go of their targets; resuming lets them target again.
        /// </summary>
        private void EntitySuspensionStateChangedEventHandler(EntitySuspensionStateChangedEvent<Sim> ev)
        {
            var weaponEntityArray = ev.SuspensionEntity.GetComponent<WeaponEntityArray<Sim>>();
            // Entities with no weapons are ignored.
            if (weaponEntityArray == null || ev.NewSuspensionState != SuspensionStateChange.Suspend)
                return;

            foreach (var item in weaponEntityArray.AllWeapons)
            {
                var weapon = item.WeaponEntity.GetComponent<Weapon>();
                if (weapon == null)
                    continue;

                WeaponHelper.ChangeTargetForWeapon(item.WeaponEntity, weapon, Target<Sim>.None, mEntityProcess);
            }
        }

        /// <summary>
        /// When a holder shuts down (dies), its weapons are let go of and despawned with it.
        /// </summary>
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            if (ev.NewStage == EntityLifetimeStage.Shutdown)
            {
                var weaponEntityArray = ev.UpdatedEntity.GetComponent<WeaponEntityArray<Sim>>();
                if (weaponEntityArray != null)
                {
                    var weapons = weaponEntityArray.AllWeapons.ToArray();
                    for (var i = 0; i < weapons.Length; i++)
                    {
                        var weaponEntity = weapons[i].WeaponEntity;
                        if (!weaponEntity.IsAlive)
                            continue;

                        bool temporaryWeapon = weaponEntityArray.TemporaryWeapons.Contains(weaponEntity);
                        WeaponHelper.UnequipWeapon(weaponEntity, mEntityProcess, temporaryWeapon);
                        mEntityProcess.Post(TriggerEntityDespawnEvent.GetEvent(weaponEntity));
                    }
                }
            }
        }
    }

    public partial class WeaponsProcessor
    {
        /// <summary>
        /// A new weapon reports through the processor's event broadcaster from the start.
        /// </summary>
        private void WeaponComponentAttachedEventHandler(WeaponComponentAttachedEvent ev)
        {
            var weapon = ev.AttachedToEntity.GetComponent<Weapon>();
            if (weapon != null)
            {
                weapon.EventBroadcaster = mEntityProcess;
            }
        }

        /// <summary>
        /// A round left the weapon: it hits its target at once, or launches the weapon's
        /// projectile. A weapon that is gone by then fires nothing.
        /// </summary>
        private void WeaponFiredShotEventHandler(WeaponFiredShotEvent ev)
        {
            var weaponEntity = ev.Record.WeaponEntity;

            var weapon = weaponEntity.GetComponent<Weapon>();
            var target = ev.Record.Target;
            if (weapon == null || !target.TargetIsValid)
                return;

            var weaponPosition = WeaponHelper.GetWeaponPosition3(weaponEntity);
            var targetPosition = target.TargetPosition;
            var directionToTarget = (targetPosition - weaponPosition).Normalized;
            var commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(weapon.HolderEntity);

            EntityBlueprint projectileBlueprint = weapon.Attributes.Projectile;
            if (projectileBlueprint == null)
            {
                FireInstantHit(
                    weaponEntity,
                    weapon,
                    weaponPosition,
                    target,
                    targetPosition,
                    directionToTarget);
            }
            else
            {
                FireProjectile(weaponEntity, weapon, commander, weaponPosition, target, projectileBlueprint);
            }
        }

        private void WeaponToggleRequestEventHandler(WeaponToggleRequestEvent ev)
        {
            var weaponEntity = ev.WeaponEntity;

            var weapon = weaponEntity.GetComponent<Weapon>();
            if (weapon == null)
                return;

            // Enable and disable requests count up and down; the toggle is posted once the
            // weapon changes between enabled and disabled.
            bool wasEnabled = weapon.IsEnabled();
            weapon.EnabledCount += ev.Enabled ? 1 : -1;
            if (wasEnabled != weapon.IsEnabled())
            {
                mEntityProcess.Post(WeaponToggledEvent<Sim>.GetEvent(weaponEntity, weapon.IsEnabled()));
            }
        }

        /// <summary>
        /// A weapon that is switched off drops its target, so it is idle once its burst is over.
        /// </summary>
        private void WeaponToggledEventHandler(WeaponToggledEvent<Sim> ev)
        {
            var weaponEntity = ev.WeaponEntity;
            var weapon = weaponEntity.GetComponent<Weapon>();

            if (weapon == null || weapon.IsEnabled())
                return;

            WeaponHelper.ChangeTargetForWeapon(weaponEntity, weapon, Target<Sim>.None, mEntityProcess);
        }

        private void TargetCandidatesChangedEventHandler(TargetCandidatesChangedEvent ev)
        {
            // This event notifies on change of selection candidates. It's a relatively expensive
            // operation that can happen each frame - could be problematic at higher unit counts

            var weaponEntity = ev.TargetingEntity;

            // Candidates of a targeting entity that is no weapon, or a weapon that died in this
            // frame, are not for this processor
            if (!weaponEntity.IsAlive || !weaponEntity.TryGetComponent(out Weapon weapon))
                return;

            // The weapon takes its targeting state machine's attack target
            WeaponHelper.ChangeTargetForWeapon(weaponEntity, weapon, ev.NewTargetCandidates.AttackTarget, mEntityProcess);

            // Inactive weapons don't take part in the leader selection
            if (!weapon.IsEnabled())
                return;

            // Target selector needs all weapons of the held array to make selection
            // Weapons with bad selections can't count alongside weapons with good selections

            var weaponHolder = weapon.HolderEntity;

            // Weapons whose holder has no weapon array never take part in leader selection.
            if (!weaponHolder.TryGetComponent(out WeaponEntityArray<Sim> weaponEntityArray))
                return;

            // Last weapon was processed, all are current, time to process
            EvaluateLeadingWeaponForWeaponHolder(weaponHolder, weaponEntityArray);
        }

        /// <summary>
        /// A killed holder with a held array has its leader re-evaluated at once, without waiting
        /// for candidate updates.
        /// The weapons of the killer that were aiming at the killed entity run their
        /// entity-killed triggers.
        /// </summary>
        private void EntitiesKilledEventHandler(EntitiesKilledEvent ev)
        {
            // An entity's weapon or an entity that holds a weapon was killed
            foreach (var killed in ev.KilledEntities)
            {
                var killedEntity = killed.Key;
                var killingEntity = killed.Value.KillingEntity;

                // Weapon holder died, this is also handled by target manager, but we must handle this
                // event for leading weapon reassignment
                if (killedEntity.TryGetComponent(out WeaponEntityArray<Sim> weaponEntityArray))
                {
                    EvaluateLeadingWeaponForWeaponHolder(killedEntity, weaponEntityArray);
                }

                if (killingEntity.TryGetComponent(out WeaponEntityArray<Sim> killerWeaponArray))
                {
                    foreach (var item in killerWeaponArray.AllWeapons)
                    {
                        var killerWeapon = item.WeaponEntity.GetComponent<Weapon>();
                        if (killerWeapon != null && killerWeapon.Target.UseTargetEntity && killerWeapon.Target.TargetEntity == killedEntity)
                        {
                            WeaponHelper.TriggerOnEntityKilledActions(killerWeapon, killingEntity, killed.Value.KillingEntityCommander, killedEntity, mEntityProcess);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A thread started for a weapon's action hands its context back to the pool once it is
        /// over.
        /// </summary>
        private void ActionThreadTerminatedEventHandler(ActionThreadTerminatedEvent ev)
        {
            if (ev.Thread != null && ev.Thread.ActionTriggerContext is WeaponActionTriggerContext context)
            {
                ActionTriggerer.Release(context);
            }
        }

        private void WeaponBurstBeginEventHandler(WeaponBurstBeginEvent ev)
        {
            QueueWeaponTrigger(ev.WeaponEntity, ev.WeaponEntity.GetComponent<Weapon>(), Data.WeaponTriggerEventID.OnBurstBegin);
        }

        private void WeaponBurstEndEventHandler(WeaponBurstEndEvent ev)
        {
            QueueWeaponTrigger(ev.WeaponEntity, ev.WeaponEntity.GetComponent<Weapon>(), Data.WeaponTriggerEventID.OnBurstEnd);
        }

        private void WeaponBurstEndingEventHandler(WeaponBurstEndingEvent ev)
        {
            QueueWeaponTrigger(ev.WeaponEntity, ev.WeaponEntity.GetComponent<Weapon>(), Data.WeaponTriggerEventID.OnBurstEnding);
        }
        private void WeaponBurstGraceBeginEventHandler(WeaponBurstGraceBeginEvent ev)
        {
            QueueWeaponTrigger(ev.WeaponEntity, ev.WeaponEntity.GetComponent<Weapon>(), Data.WeaponTriggerEventID.OnBurstGraceBegin);
        }
        private void WeaponBurstGraceEndEventHandler(WeaponBurstGraceEndEvent ev)
        {
            QueueWeaponTrigger(ev.WeaponEntity, ev.WeaponEntity.GetComponent<Weapon>(), Data.WeaponTriggerEventID.OnBurstGraceEnd);
        }

        /// <summary>
        /// The weapon's trigger of the event runs at the start of the next frame, with the weapon's
        /// state as it is now.
        /// </summary>
        private void QueueWeaponTrigger(Entity<Sim> weaponEntity, Weapon weapon, Data.WeaponTriggerEventID eventID)
        {
            if (weapon == null || eventID == Data.WeaponTriggerEventID.None)
                return;

            mTriggeredEvents.Add(new GroupWeaponTriggersEvent.WeaponTriggerEventEntry(weaponEntity, eventID, weapon.Target,
                weapon.CurrentState?.GetType(), weapon.CurrentStateTimeRemaining));
        }



        #region Weapon Helpers

        /// <summary>
        /// The leading weapon of a holder is its first weapon that holds a target in range; it
        /// stays the leader while no other weapon has one.
        /// </summary>
        private void EvaluateLeadingWeaponForWeaponHolder(Entity<Sim> weaponHolder, WeaponEntityArray<Sim> weaponEntityArray)
        {
            // Leading candidate found
            // They may still have previously had someone that will need to be replaced

            if (TryDetermineNewLeadingWeaponForWeaponHolder(weaponHolder, weaponEntityArray, out var newLeadingWeapon))
            {
                // Determine their burst stance status by target status
                WeaponHelper.ChangeLeadingWeapon(weaponHolder, weaponEntityArray, newLeadingWeapon, mEntityProcess);
            }
        }

        /// <summary>
        /// Finds the first weapon of the array, in array order, whose target is in its range.
        /// Returns false when that weapon already leads or when none qualifies.
        /// </summary>
        private bool TryDetermineNewLeadingWeaponForWeaponHolder(Entity<Sim> weaponHolder, WeaponEntityArray<Sim> weaponEntityArray, out Entity<Sim> newLeadingWeapon)
        {
            newLeadingWeapon = Entity<Sim>.None;

            var weaponRosterIDEntries = weaponEntityArray.AllWeapons;

            for (int i = 0; i < weaponRosterIDEntries.Count; i++)
            {
                var entry = weaponRosterIDEntries[i];
                var weaponEntity = entry.WeaponEntity;

                if (weaponEntity == Entity<Sim>.None || !weaponEntity.IsAlive)
                    continue;

                var weapon = weaponEntity.GetComponent<Weapon>();

                // Just because a new target wasn't found, doesn't mean it won't want to continue firing
                if (weapon == null || !weapon.IsEnabled() || !weapon.Target.TargetIsValid || !WeaponHelper.IsTargetInWeaponRange(weaponEntity, weapon, weapon.Target))
                    continue;

                newLeadingWeapon = weaponEntity;
                break;
            }

            return newLeadingWeapon != Entity<Sim>.None && newLeadingWeapon != weaponEntityArray.LeadingWeapon;
        }

        /// <summary>
        /// Every event ID goes to the weapon's triggers of that event.
        /// </summary>
        private void TriggerWeaponEventResponse(Entity<Sim> weaponEntity, Weapon weapon, Data.WeaponTriggerEventID eventID)
        {
            WeaponHelper.TriggerEventResponse(weaponEntity, weapon, eventID, mEntityProcess);
        }

        /// <summary>
        /// The shot hit: the weapon's action runs on what it hit and the firing entity's action on
        /// the firing entity, each with a trigger context facing along the shot; a weapon with an
        /// area of effect splashes around the hit.
        /// </summary>
        private void TriggerOnShotHitActions(Entity<Sim> weaponEntity, Weapon weapon, Entity<Sim> weaponCommander, Target<Sim> target, Vector3 directionToTarget)
        {
            var parameters = new WeaponActionTriggerParameters(directionToTarget);

            if (weapon.OnShotHitAction != null && target.UseTargetEntity)
            {
                mEntityProcess.Post(EnqueueActionEvent.GetEvent(weapon.OnShotHitAction, weaponEntity, weaponCommander, target.TargetEntity,
                    ActionCollectionCompletionEventType.None, Target<Sim>.Create(weapon.HolderEntity), actionTriggerContext: ActionTriggerer.Reserve(parameters)));
            }

            if (weapon.OnShotFiredAction != null)
            {
                mEntityProcess.Post(EnqueueActionEvent.GetEvent(weapon.OnShotFiredAction, weaponEntity, weaponCommander, weapon.HolderEntity,
                    ActionCollectionCompletionEventType.None, target, actionTriggerContext: ActionTriggerer.Reserve(parameters)));
            }

            var areaOfEffectAction = weapon.Attributes.AreaOfEffectAction?.Action;
            if (areaOfEffectAction != null)
            {
                mEntityProcess.Post(EnqueueActionEvent.GetEvent(areaOfEffectAction, weaponEntity, weaponCommander, weapon.HolderEntity,
                    ActionCollectionCompletionEventType.None, Target<Sim>.Create(target.TargetPosition), actionTriggerContext: ActionTriggerer.Reserve(parameters)));
            }
        }

        /// <summary>
        /// The weapon's projectile is made at the weapon, aimed at the target; it hits when it
        /// arrives.
        /// </summary>
        private void FireProjectile(Entity<Sim> weaponEntity, Weapon weapon, Entity<Sim> firingCommander, Vector3 firingPosition, Target<Sim> target, EntityBlueprint projectileBlueprint)
        {
            firingPosition = UpdateFiringPositionToBoundBoneLocation(weaponEntity, weapon, firingPosition, target);

            var weaponProxy = new WeaponProxy(weapon.Attributes, weapon.HolderEntity, weapon.OnShotHitAction);
            var projectileCreationPayload = new ProjectileCreationPayload(projectileBlueprint, weaponEntity, weaponProxy, firingPosition, firingCommander,
                weaponEntity.GetComponent<TargetingStateMachine>()?.Attributes, target, weapon.Attributes.ProjectileScatterRadius, false);
            ProjectileCreator.CreateProjectileEntity(mEntityProcess, projectileCreationPayload, mRNG, mProfiler);
        }

        /// <summary>
        /// The hit is reported at once: the hit processor applies it to the target's vitals this
        /// frame.
        /// </summary>
        private void FireInstantHit(Entity<Sim> weaponEntity,
            Weapon weapon,
            Vector3 weaponPosition,
            Target<Sim> target,
            Vector3 targetPosition,
            Vector3 directionToTarget)
        {
            var hitEvent = WeaponHitEvent.GetEvent(
                target,
                targetPosition,
                directionToTarget,
                weapon.Attributes,
                weaponEntity,
                weapon.HolderEntity);
            mHitRecords.Add(hitEvent.Record);
            mEntityProcess.Post(hitEvent);

            TriggerOnShotHitActions(weaponEntity, weapon, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(weapon.HolderEntity), target, directionToTarget);
        }

        private IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters> ActionTriggerer => this;

        /// <summary>
        /// Contexts come from a pool and are returned through Release; the orientation is
        /// overwritten on every reserve.
        /// </summary>
        WeaponActionTriggerContext IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters>.Reserve(
            WeaponActionTriggerParameters parameters)
        {
            var context = mActionTriggerContextPool.Reserve();
            // The action faces along the shot, on the ground plane.
            context.Orientation = Orientation2.FromDirection(new Vector2(parameters.ShotDirectionNormalized.X, parameters.ShotDirectionNormalized.Z));

            return context;
        }

        void IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters>.Release(WeaponActionTriggerContext actionTriggerContext)
        {
            actionTriggerContext.Orientation = default;
            mActionTriggerContextPool.Release(actionTriggerContext);
        }

        /// <summary>
        /// The shot leaves from the weapon's current muzzle, turret by turret, when the weapon's
        /// skeletons bind them; otherwise from the weapon itself.
        /// </summary>
        private Vector3 UpdateFiringPositionToBoundBoneLocation(Entity<Sim> weaponEntity, Weapon weapon, Vector3 firingPosition, Target<Sim> target)
        {
            // Get weapon offset from attributes
            var localSkeleton = GetCurrentTurretForWeaponAndIncrement(weapon);
            if (localSkeleton == null)
            {
                return firingPosition;
            }

            var localMuzzle = GetCurrentMuzzleForWeaponAndIncrement(localSkeleton, weapon);
            return firingPosition + localMuzzle.Position;
        }

        /// <summary>
        /// Cycles through the weapon's skeletons (its turrets); none when it has none.
        /// </summary>
        private SkeletonInfo GetCurrentTurretForWeaponAndIncrement(Weapon weapon)
        {
            var skeletons = weapon.Attributes.WeaponSkeletons;
            if (skeletons == null || skeletons.Length == 0)
            {
                return null;
            }

            // Zero is treated as one turret, so the modulo never divides by zero.
            var count = skeletons.Length;

            var turretBone = skeletons[weapon.CurrentTurret % count];
            weapon.CurrentTurret = (weapon.CurrentTurret + 1) % count;
            return turretBone;
        }

        private bool TryGetTurretPivot(SkeletonInfo weaponSkeleton, BindableBones pivotBone, out Vector3 localPivotPosition)
        {
            // Filter quaternions, no entity orientation applied - caller should apply parentEntity.Orientation as necessary
            if (weaponSkeleton.TryGetValue((int)pivotBone, out var value))
            {
                localPivotPosition = value.Position;
                return true;
            }

            localPivotPosition = Vector3.Zero;
            return false;
        }

        /// <summary>
        /// Cycles through the skeleton's muzzles from Muzzle00; when the current muzzle bone is
        /// missing, falls back to Muzzle00 and starts the cycle again.
        /// </summary>
        private BoneInfo GetCurrentMuzzleForWeaponAndIncrement(SkeletonInfo weaponSkeleton, Weapon weapon)
        {
            if (weaponSkeleton.TryGetValue((int)(BindableBones.Muzzle00 + weapon.CurrentMuzzle), out var muzzleBone))
            {
                weapon.CurrentMuzzle = weapon.CurrentMuzzle + 1;
                return muzzleBone;
            }

            weapon.CurrentMuzzle = 1;
            return weaponSkeleton.TryGetValue((int)BindableBones.Muzzle00, out muzzleBone) ? muzzleBone : default;
        }

        #endregion
    }
}
