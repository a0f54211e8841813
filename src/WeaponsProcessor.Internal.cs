using System;
using Carbon.Core;
using Carbon.Core.Data;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Partitioning;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Attributes;
using Carbon.Audio;
using System.Diagnostics;

namespace Carbon.Simulation
{
    public partial class WeaponsProcessor : SimProcessorBase,
        IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters>,
        IUse<PoolConfigProvider>
    {
        private const int kActionTriggerContextPoolSize = 2400;
        private const int kActionTriggerContextPoolGrowth = 10;

        private static readonly Name sCurrentStateLabel = new Name("CurrentState");
        private static readonly Name sTargetLabel = new Name("Target");

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private readonly Real mDeltaTime;
        private readonly HeightGridLayer mHeightGridLayer;
        private readonly Carbon.Core.Collections.Collection<GroupWeaponTriggersEvent.WeaponTriggerEventEntry> mTriggeredEvents = new Carbon.Core.Collections.Collection<GroupWeaponTriggersEvent.WeaponTriggerEventEntry>();
        private readonly StackPool<WeaponActionTriggerContext> mActionTriggerContextPool;
        /// <summary>
        /// Upper bounds for the random scatter angle, passed to GetRandomAngleOffset.
        /// </summary>
        private static readonly Real kMaxRandomnessAngleInstantHit = 10.MakeRealFromInt();
        private static readonly Real kMaxRandomnessAngleProjectileHit = 5.MakeRealFromInt();
        /// <summary>
        /// Only this processor draws from this generator, so scatter depends on the order of calls
        /// on it.
        /// </summary>
        private readonly Carbon.Core.Numerics.Q64.Random mRNG = new Carbon.Core.Numerics.Q64.Random();

        /// <summary>
        /// Expected upper bound on weapon hits per frame.
        /// </summary>
        public const int kMaxExpectedWeaponHitEventsPerFrame = 800;

        private PoolManager mWeaponStatePools;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessWeaponDelegate;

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
        /// Registers the handlers before the state pools are initialised; the pools are destroyed
        /// on shutdown.
        /// </summary>
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;

            entityProcess.AddEventHandler<EntitySuspensionStateChangedEvent<Sim>>(EntitySuspensionStateChangedEventHandler);
            entityProcess.AddEventHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.AddEventHandler<WeaponComponentAttachedEvent>(WeaponComponentAttachedEventHandler);
            entityProcess.AddEventHandler<WeaponFiredShotEvent>(WeaponFiredShotEventHandler);
            entityProcess.AddEventHandler<WeaponToggleRequestEvent>(WeaponToggleRequestEventHandler);
            entityProcess.AddEventHandler<WeaponToggledEvent<Sim>>(WeaponToggledEventHandler);
            entityProcess.AddEventHandler<TargetCandidatesChangedEvent>(TargetCandidatesChangedEventHandler);
            entityProcess.AddEventHandler<EntitiesKilledEvent>(EntitiesKilledEventHandler);
            entityProcess.AddEventHandler<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);
            entityProcess.AddEventHandler<WeaponBurstBeginEvent>(WeaponBurstBeginEventHandler);
            entityProcess.AddEventHandler<WeaponBurstEndEvent>(WeaponBurstEndEventHandler);
            entityProcess.AddEventHandler<WeaponBurstEndingEvent>(WeaponBurstEndingEventHandler);
            entityProcess.AddEventHandler<WeaponBurstGraceBeginEvent>(WeaponBurstGraceBeginEventHandler);
            entityProcess.AddEventHandler<WeaponBurstGraceEndEvent>(WeaponBurstGraceEndEventHandler);

            // The size and growth constants come from another part of this partial class.
            mWeaponStatePools.Initialize(kAbstractWeaponPoolSize, kAbstractWeaponPoolGrowth);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mWeaponStatePools.Destroy();
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Reverts to c-style loop in order to account for entities being
            // added to the live list while processing

            // Target fetching is run on the independent TargetProcessor. After TargetProcessor
            // fetches new targets for weapons, it posts a TargetCandidatesChangedEvent.
            // On this event, WeaponsProcessor will begin checks on weapon burst iteration
            // intentions, i.e. deciding whether to restart burst, continue bursting current target,
            // or end burst
            // If it decides to change targets, it posts a WeaponTargetChangedEvent for all other
            // systems to receive, as well as posting to internal dictionary here. This allows weapon
            // processing to operate independently from core logic i.e., whether or not the weapon
            // decides to pick a new target.
            var entityManager = entityProcess.Entities;

            // Queued trigger events are drained before weapons are processed, so actions see the
            // trigger state set during the previous frame.
            GroupWeaponTriggersEvent.WeaponTriggerEventEntry eventEntry;
            while (mTriggeredEvents.Count > 0)
            {
                eventEntry = mTriggeredEvents[0];
                TriggerWeaponEventResponse(eventEntry.Entity, eventEntry.ActionThread.Weapon, eventEntry.EventID);
                // Entries are always taken from index 0 to keep queue order; removing from the
                // front makes draining cost grow with the square of the count.
                mTriggeredEvents.RemoveAtUnsafe(0);
            }

            // The count is read on every pass, so entities added during processing are still
            // reached in this frame.
            for (int i = 0; i < entityManager.Count; i++)
            {
                var entity = entityManager[i];
                // Might be removed willingly or unwillingly
                if (entity == Entity<Sim>.None || !entity.Alive)
                    continue;

                // Each weapon is ticked once per frame with a fixed mDeltaTime.
                ProcessWeapon(entity, consistencyRecord);
            }
        }

        /// <summary>
        /// Per-frame tick: death timing, state transition, controller update, then aiming and
        /// firing or leader re-evaluation.
        /// </summary>
        private void ProcessWeapon(Entity<Sim> weaponEntity, IConsistencyRecord consistencyRecord)
        {
            var weapon = weaponEntity.Controller<Weapon>();
            if (weapon == null)
                return;

            if (weaponEntity != Entity<Sim>.None && weaponEntity.Attributes.TryGet(out Data.WeaponHealthAttributes weaponHealth) && weaponEntity.Attributes.TryGet(out HealthAttributes health))
            {
                if (health.IsDead)
                {
                    // Health state is created lazily the first time the weapon is found dead.
                    if (!weaponEntity.Attributes.TryGetState(out Data.WeaponHealthState healthState))
                    {
                        healthState = weaponEntity.Attributes.Create<Data.WeaponHealthState>();
                    }

                    // Zero means "not yet recorded", so the time of death is stamped only once. A
                    // death at time 0 would be stamped again on the next frame.
                    if (healthState.TimeOfDeath == 0)
                    {
                        healthState.TimeOfDeath = consistencyRecord.FrameStartTime.Nanoseconds;
                    }

                    var exceedsThreshold = false;

                    // A threshold in the attributes takes priority over the one stored in state.
                    // Example: death at 1,000 ns with a 500 ns threshold destroys the weapon at
                    // the first frame that starts after 1,500 ns.
                    if (weaponHealth.DeathDestructionThreshold.HasValue)
                    {
                        exceedsThreshold = (consistencyRecord.FrameStartTime.Nanoseconds - healthState.TimeOfDeath) > weaponHealth.DeathDestructionThreshold.Value.Nanoseconds;
                    }
                    else
                    {
                        // With no threshold in the attributes and a stored value of zero, the
                        // weapon is never flagged here.
                        if (healthState.TimeOfDestructionThreshold > 0)
                        {
                            exceedsThreshold = (consistencyRecord.FrameStartTime.Nanoseconds - healthState.TimeOfDeath) > healthState.TimeOfDestructionThreshold;
                        }
                    }

                    if (exceedsThreshold)
                    {
                        // Flagged for destruction and skipped for the rest of this frame.
                        weaponEntity.Flag(EntityStateFlag.IsDestroyed);
                        return;
                    }
                }
            }

            // Don't do anything if this is being destroyed
            if (!weaponEntity.Alive)
                return;

            // Suspended entity, don't do anything
            if (weaponEntity.State == EntityState.Suspended)
                return;

            // The transition is applied before Update, so Update runs in the new state.
            if (weapon.Controller.TryGetTransition(mDeltaTime, out var fromState, out var toState, out var payload))
            {
                TransitionStates(weaponEntity, weapon, fromState, toState, payload);
            }

            // Will also fire Burst End events based on which state they're in, and their context
            weapon.Controller.Update(mDeltaTime);

            // Selectable, equipped to enter any state
            if (weapon.IsActive && weaponEntity.State == EntityState.Created)
            {
                // A fresh target is fetched every frame; aiming and firing below use it.
                if (TargetSelector.TryFetchPrioritizedTarget(weapon.WeaponEntity, weapon, out var target))
                {
                    var vectorToTarget = (target.Position - weapon.WeaponEntity.Position);
                    var directionToTarget = vectorToTarget.Normalize();

                    // Get weapon offset from attributes
                    var localSkeleton = GetCurrentTurretForWeaponAndIncrement(weapon);
                    var localMuzzle = GetCurrentMuzzleForWeaponAndIncrement(localSkeleton, weapon);
                    if (TargetValidator.ValidForAiming(weapon.WeaponAttributes.Aiming, weapon.WeaponEntity, target))
                    {
                        DebugDraw.Polyline(new[] { weaponEntity.Position, target.Position }, Colors.DarkBlue, 2, 1);
                    }

                    if (weapon.MeshAttributes != Mesh.None)
                    {
                        // Turret aiming is only used when both pivot bones exist and lie within 10
                        // units of each other on every axis; otherwise the weapon fires directly.
                        if (TryGetTurretPivot(localSkeleton, BindableBones.TurretPivotHorizontal, out var horizontalPivotPosition)
                            && TryGetTurretPivot(localSkeleton, BindableBones.TurretPivotVertical, out var verticalPivotPosition)
                            && Math.Abs(horizontalPivotPosition.X - verticalPivotPosition.X) < 10
                            && Math.Abs(horizontalPivotPosition.Y - verticalPivotPosition.Y) < 10
                            && Math.Abs(horizontalPivotPosition.Z - verticalPivotPosition.Z) < 10)
                        {
                            var lookRotation = Quaternion.LookRotation(directionToTarget, weapon.WeaponEntity.Position.UnitY())
                                .RotateByMinAngle(weapon.Transform.Forward, weapon.WeaponAttributes.RotationSpeed);

                            // Rotation is limited to RotationSpeed per frame, so the turret turns
                            // toward the target over several frames.
                            weapon.IntendedOrientation = weapon.WeaponEntity.Orientation.RotateByMinAngle(lookRotation, weapon.WeaponAttributes.RotationSpeed);

                            CalculateAzimuthAndAltitudeAnglesApproximated(
                                vectorToTarget,
                                weapon.IntendedOrientation,
                                out weapon.AzimuthAngle,
                                out weapon.AltitudeAngle);
                        }
                        else
                        {
                            Vector3 projectileDirectionTarget;

                            // Instant hits receive random scatter inside a cylinder; projectiles
                            // are fired at the target without scatter.
                            if (weapon.WeaponAttributes.InstantHit)
                            {
                                // No per-projectile offset
                                projectileDirectionTarget = CalculateScatterWithinCylinder(
                                    directionToTarget,
                                    weapon.WeaponAttributes.RayRadius,
                                    weapon.WeaponAttributes.RayDistance,
                                    weapon.WeaponAttributes.ScatterScalar,
                                    kMaxRandomnessAngleInstantHit);

                                FireInstantHit(
                                    weaponEntity,
                                    weapon,
                                    localMuzzle.Position,
                                    target,
                                    target.Position,
                                    projectileDirectionTarget);
                            }
                            else
                            {
                                FireProjectile(weaponEntity, weapon, weapon.Commander, localMuzzle.Position, target, weapon.WeaponAttributes.ProjectileBlueprint);
                            }
                        }
                    }
                }
                else
                {
                    // With no target, a weapon still firing its burst keeps shooting at its last
                    // target with the current muzzle positions.
                    if (weapon.CurrentIntent == WeaponIntent.NormalFiring)
                    {
                        if (weapon.RemainingBurstDuration.Seconds != 0)
                        {
                            if (weapon.PerShotCounter > 0)
                            {
                                for (var i = 0; i < weapon.PerShotCounter; i++)
                                {
                                    // Didn't fire this frame, uses the last available position
                                    var localMuzzle = GetCurrentMuzzleForWeaponAndIncrement(weapon);

                                    FireProjectile(weaponEntity, weapon, weapon.Commander, localMuzzle, weapon.Target, weapon.WeaponAttributes.ProjectileBlueprint);

                                }
                            }
                        }
                    }

                    // Losing the target triggers a leader re-evaluation for the holder's whole
                    // array.
                    var weaponHolder = weaponEntity.Parent;
                    if (weaponHolder.AttachedComponent<WeaponEntityArray<Sim>>(out var weaponEntityArray))
                    {
                        EvaluateLeadingWeaponForWeaponHolder(weaponHolder, weaponEntityArray);
                    }
                }
            }
        }

        /// <summary>
        /// Exit is published before enter, and both before SetState, so listeners see the old state
        /// during the exit event.
        /// </summary>
        private void TransitionStates(Entity<Sim> entity, Weapon weapon, WeaponStateBase fromState, WeaponStateBase toState, WeaponStatePayload payload)
        {
            PublishBroadcastEvent(WeaponStateExitEvent<Sim>.GetEvent(weapon.WeaponEntity, weapon.Controller, fromState));
            PublishBroadcastEvent(WeaponStateEnterEvent<Sim>.GetEvent(weapon.WeaponEntity, weapon.Controller, toState));
            weapon.Controller.SetState(toState);

            TrackCycles(entity, weapon, toState.GetType());
        }

        /// <summary>
        /// Counts shots left in a burst. At zero it reloads to BurstAmount - 1, because entering
        /// the state is itself the first shot; for example, BurstAmount 3 gives 2, 1, 0.
        /// </summary>
        private void TrackCycles(Entity<Sim> entity, Weapon weapon, System.Type currentStateType)
        {
            if (currentStateType == typeof(WeaponBurstState))
            {
                if (weapon.RemainingBurstAmount == 0)
                {
                    weapon.RemainingBurstAmount = weapon.WeaponAttributes.BurstAmount - 1;
                }
                else
                {
                    weapon.RemainingBurstAmount--;
                }

                PublishBroadcastEvent(WeaponBurstAmountChangeEvent<Sim>.GetEvent(weapon.WeaponEntity, weapon.RemainingBurstAmount));

                PublishBroadcastEvent(WeaponCycleBeganEvent<Sim>.GetEvent(weapon.WeaponEntity, true, weapon.RemainingBurstAmount));
            }
        }

        /// <summary>
        /// Suspended threads resume on the next frame; resuming an entity sets ResumeFrame to -1.
        /// </summary>
        private void EntitySuspensionStateChangedEventHandler(EntitySuspensionStateChangedEvent<Sim> ev)
        {
            var currentFrame = mCurrentFrame;

            var entityId = ev.Entity.Id;
            // Entities with no threads, or a null record, are ignored.
            if (!EntityThreadRecord.TryGetValue(entityId, out var threadRecords) || threadRecords == null)
                return;

            int actionThreadCount = threadRecords.Length;
            for (var thread = 0; thread < actionThreadCount; thread++)
            {
                var actionThreadIndex = threadRecords[thread];
                // A negative index marks an empty slot.
                var actionThread = actionThreadIndex < 0 ? null : mActionThreads.Internal_GetUnsafe(actionThreadIndex);

                if (actionThread == null)
                    continue;

                if (ev.Entity.IsSuspended)
                {
                    // Scope hooks are called only when every OptimizationFull flag bit is set.
                    if ((actionThread.Flags & ActionThreadFlags.OptimizationFull) == ActionThreadFlags.OptimizationFull)
                    {
                        actionThread.Controller.OnScopeEnter();
                    }

                    actionThread.ResumeFrame = currentFrame + 1;
                }
                else
                {
                    if ((actionThread.Flags & ActionThreadFlags.OptimizationFull) == ActionThreadFlags.OptimizationFull)
                    {
                        actionThread.Controller.OnScopeExit();
                    }

                    actionThread.ResumeFrame = -1;
                }
            }
        }

        /// <summary>
        /// Before destruction, the entity's threads are cleaned up; if it has none, its weapon
        /// arrays that are not held are destroyed instead.
        /// </summary>
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            if (ev.LifetimeStage == EntityLifetimeStage.PreDestroy)
            {
                if (EntityThreadRecord.TryGetValue(ev.Entity.Id, out var weapons))
                {
                    for (var i = 0; i < weapons.Length; i++)
                    {
                        var weapon = mActionThreads.Internal_GetUnsafe(weapons[i]);

                        // Only threads that are destroyed or held are handed to
                        // DestroyOrReturnActionThread; all others are skipped.
                        if (!weapon.Destroyed && !weapon.Held)
                            continue;

                        DestroyOrReturnActionThread(ev.Entity, weapon, i, true);
                    }
                }
                else
                {
                    if (EntityWeaponArrayRecord.TryGetValue(ev.Entity.Id, out var weaponArrays))
                    {
                        for (var i = 0; i < weaponArrays.Length; i++)
                        {
                            var weaponArray = mWeaponArrays.Internal_GetUnsafe(weaponArrays[i]);

                            if (!weaponArray.Held)
                            {
                                WeaponLibraryController.DestroyWeaponArray(weaponArray);
                            }
                        }
                    }
                }
            }
        }
    }

    public partial class WeaponsProcessor
    {
        private void WeaponComponentAttachedEventHandler(WeaponComponentAttachedEvent ev)
        {
            WeaponHelper.CreateWeaponComponent(ev.AttachedToEntity, ev.Attributes, EventCommunicator);
        }

        /// <summary>
        /// Assumes the entity has a Weapon controller; the result is not checked for null.
        /// </summary>
        private void WeaponFiredShotEventHandler(WeaponFiredShotEvent ev)
        {
            var weaponEntity = ev.WeaponEntity;

            var weapon = weaponEntity.Controller<Weapon>();

            TriggerOnShotFiredAction(weaponEntity, weapon, weapon.Commander, weapon.TriggerState.Target, weapon.TriggerState.DirectionToTarget);
        }

        private void WeaponToggleRequestEventHandler(WeaponToggleRequestEvent ev)
        {
            var weaponEntity = ev.WeaponEntity;

            var weapon = weaponEntity.Controller<Weapon>();
            weapon.Toggle(true, true);
        }

        /// <summary>
        /// Keeps the controller's stored state name in line with the toggle: search when active,
        /// inactive otherwise.
        /// </summary>
        private void WeaponToggledEventHandler(WeaponToggledEvent<Sim> ev)
        {
            var weaponEntity = ev.WeaponEntity;
            var weapon = weaponEntity.Controller<Weapon>();

            if (weapon.IsActive)
            {
                weapon.Controller.Data.Set(sCurrentStateLabel, new Name(nameof(WeaponSearchState)));
            }
            else
            {
                weapon.Controller.Data.Set(sCurrentStateLabel, new Name(nameof(WeaponInactiveState)));
            }
        }

        private void TargetCandidatesChangedEventHandler(TargetCandidatesChangedEvent ev)
        {
            // This event notifies on change of selection candidates. It's a relatively expensive
            // operation that can happen each frame - could be problematic at higher unit counts

            var weaponEntity = ev.WeaponEntity;

            // Already processed or died in this frame
            if (!weaponEntity.Alive || weaponEntity.Controller<Weapon>().Processed)
                return;

            var weapon = weaponEntity.Controller<Weapon>();

            // Inactive weapons don't select targets
            if (!weapon.IsActive)
                return;

            // Target selector needs all weapons of the held array to make selection
            // Weapons with bad selections can't count alongside weapons with good selections

            var weaponHolder = weaponEntity.Parent;

            // Weapons whose holder has no weapon array never take part in leader selection.
            if (!weaponHolder.AttachedComponent<WeaponEntityArray<Sim>>(out var weaponEntityArray))
                return;

            // Can still receive events for weapons that don't belong to a Weapon Array.
            if (!weaponEntityArray.HeldWeapon)
                return;

            // Some weapon received, hasn't been processed this frame
            // But all of the weapons of the array weren't processed yet
            // We wait until all are ready
            if (!AllLeadingWeaponCandidatesUpdatedForWeaponHolder(weaponHolder, weaponEntityArray))
                return;

            // Last weapon was processed, all are current, time to process
            EvaluateLeadingWeaponForWeaponHolder(weaponHolder, weaponEntityArray);
        }

        /// <summary>
        /// A killed holder with a held array has its leader re-evaluated at once, without waiting
        /// for candidate updates.
        /// </summary>
        private void EntitiesKilledEventHandler(EntitiesKilledEvent ev)
        {
            // An entity's weapon or an entity that holds a weapon was killed
            for (int i = 0; i < ev.Entities.Length; i++)
            {
                var weaponHolder = ev.Entities[i];

                // Weapon holder died, this is also handled by target manager, but we must handle this
                // event for leading weapon reassignment
                if (weaponHolder.AttachedComponent<WeaponEntityArray<Sim>>(out var weaponEntityArray))
                {
                    if (!weaponEntityArray.HeldWeapon)
                        continue;

                    EvaluateLeadingWeaponForWeaponHolder(weaponHolder, weaponEntityArray);
                }
            }
        }

        private void ActionThreadTerminatedEventHandler(ActionThreadTerminatedEvent ev)
        {
        }

        private void WeaponBurstBeginEventHandler(WeaponBurstBeginEvent ev)
        {
            var weapon = ev.WeaponEntity.Controller<Weapon>();

            
            // Goes through arming first only when there is a positive arming delay.
            weapon.Controller.TrySetState(weapon.WeaponAttributes.TIsArmingDelay > Real.Zero ? typeof(WeaponArmingState) : typeof(WeaponBurstState));
        }

        private void WeaponBurstEndEventHandler(WeaponBurstEndEvent ev)
        {
            var weapon = ev.WeaponEntity.Controller<Weapon>();

            // Goes through disarming only when there is a positive disarming duration; otherwise
            // it returns directly to search.
            if (weapon.WeaponAttributes.TDisarmingDuration > Real.Zero)
            {
                weapon.Controller.TrySetState(typeof(WeaponDisarmingState));
            }
            else
            {
                weapon.Controller.TrySetState(typeof(WeaponSearchState));
            }
        }

        private void WeaponBurstEndingEventHandler(WeaponBurstEndingEvent ev)
        {
            var weapon = ev.WeaponEntity.Controller<Weapon>();

            weapon.Controller.TrySetState(typeof(WeaponBurstGraceState));
        }
        private void WeaponBurstGraceBeginEventHandler(WeaponBurstGraceBeginEvent ev)
        {
            var weapon = ev.WeaponEntity.Controller<Weapon>();

            weapon.Controller.TrySetState(typeof(WeaponBurstState));
        }
        private void WeaponBurstGraceEndEventHandler(WeaponBurstGraceEndEvent ev)
        {
            var weapon = ev.WeaponEntity.Controller<Weapon>();

            weapon.Controller.TrySetState(typeof(WeaponBurstEndState));
        }
        /// <summary>
        /// Only the gas hit effect does anything; a hit with an invalid target adds nothing.
        /// </summary>
        private void WeaponHitEventHandler(WeaponHitEvent ev)
        {
            var record = ev.Record;

            var weapon = record.WeaponEntity.Controller<Weapon>();

            switch (weapon.WeaponAttributes.HitEffect.EffectType1)
            {
                case Data.WeaponFireImpactEffectType.Gas:
                    {
                        var target = record.Target;
                        if (!target.IsValid())
                            return;

                        // The area is a single point at the target's position; its interval runs
                        // from the target's Z to Z plus EventDuration, so Z serves as the start of
                        // the interval.
                        Carbon.Simulation.Utilities.IntervalPayloadTreeHelper.AddToIntervals(
                            mSchedulingContext,
                            mGasRiskAreaTree,
                            record.Target.Position.XYVector2(),
                            record.Target.Position.XYVector2(),
                            weapon.WeaponAttributes.HitEffect.RiskSystemId,
                            record.Target.Position.Z,
                            record.Target.Position.Z + weapon.WeaponAttributes.HitEffect.EventDuration,
                            Carbon.Core.Search.STQuadtree.IntervalQueryType.Growable | Carbon.Core.Search.STQuadtree.IntervalQueryType.Persistent);

                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Store the new target first, then broadcast the change, so listeners read the new target
        /// from the controller. A null weapon is ignored.
        /// </summary>
        private void ChangeTargetForWeapon(Entity<Sim> weaponEntity, Weapon weapon, Target<Sim> newTarget)
        {
            if (weapon != null)
            {
                var previousTarget = weapon.Target;
                // Update weapon to have new target
                weapon.Controller.Data.Set(sTargetLabel, newTarget);

                // Broadcast for anyone that cares
                PublishBroadcastEvent(WeaponTargetChangedEvent<Sim>.GetEvent(weaponEntity, previousTarget, newTarget));
            }
        }



        #region Weapon Helpers
        /// <summary>
        /// True when every live weapon in the roster has been processed; dead or missing entries do
        /// not block it.
        /// </summary>
        private bool AllLeadingWeaponCandidatesUpdatedForWeaponHolder(Entity<Sim> weaponHolder, WeaponEntityArray<Sim> weaponEntityArray)
        {
            var weaponRosterIDEntries = weaponEntityArray.WeaponRosterIDEntries;

            for (int i = 0; i < weaponRosterIDEntries.Length; i++)
            {
                var entry = weaponRosterIDEntries[i];
                var weaponEntity = SceneGraph.EntityById(entry.WeaponEntityId);

                if (weaponEntity == Entity<Sim>.None || !weaponEntity.Alive)
                    continue;

                Weapon weapon;
                if ((weapon = weaponEntity.Controller<Weapon>()) != null)
                {
                    if (!weapon.Processed)
                        return false;
                }
            }

            return true;
        }

        private void EvaluateLeadingWeaponForWeaponHolder(Entity<Sim> weaponHolder, WeaponEntityArray<Sim> weaponEntityArray)
        {
            // Leading candidate found
            // They may still have previously had someone that will need to be replaced

            if (TryDetermineNewLeadingWeaponForWeaponHolder(weaponHolder, weaponEntityArray, out var newLeadingWeapon))
            {
                // Determine their burst stance status by target status
                UpdateWeaponsPostLeadingWeaponDetermination(weaponEntityArray);
            }
        }

        /// <summary>
        /// Retargets every weapon in the roster and applies the firing policy. newLeadingWeapon is
        /// never assigned here, so this always returns false.
        /// </summary>
        private bool TryDetermineNewLeadingWeaponForWeaponHolder(Entity<Sim> weaponHolder, WeaponEntityArray<Sim> weaponEntityArray, out Entity<Sim> newLeadingWeapon)
        {
            newLeadingWeapon = Entity<Sim>.None;

            var weaponRosterIDEntries = weaponEntityArray.WeaponRosterIDEntries;

            for (int i = 0; i < weaponRosterIDEntries.Length; i++)
            {
                var entry = weaponRosterIDEntries[i];
                var weaponEntity = SceneGraph.EntityById(entry.WeaponEntityId);

                if (weaponEntity == Entity<Sim>.None)
                    continue;

                // May be null; ChangeTargetForWeapon tolerates that, but the policy call below
                // does not.
                var weapon = weaponEntity.Controller<Weapon>();

                // Causal fetching from TargetManager or direct target update from entities killed event
                TargetSelector.TryFetchPrioritizedTarget(weaponEntity, weapon, out Target<Sim> newTarget);

                ChangeTargetForWeapon(weaponEntity, weapon, newTarget);

                // Just because a new target wasn't found, doesn't mean it won't want to continue firing
                // Decide for each of the weapons of the weapon holder if they should be turned off

                // First we check if there's a good alternative weapon
                // If there's another good weapon, we move to fire from that once this one finishes burst and pauses for bearing realignment
                // Else the weapon continues to fire while bearings realign
                EnforceMultiWeaponFiringPolicyForPermanentWeapon(weaponEntityArray, weaponEntity, weapon);
            }

            return newLeadingWeapon != Entity<Sim>.None;
        }

        private void UpdateWeaponsPostLeadingWeaponDetermination(WeaponEntityArray<Sim> weaponEntityArray)
        {
        }

        /// <summary>
        /// Taken by reference, so the comparison always sees the array's current candidate.
        /// </summary>
        private void EnforceMultiWeaponFiringPolicyForPermanentWeapon(WeaponEntityArray<Sim> weaponEntityArray, Entity<Sim> weaponEntity, Weapon weapon)
        {
            ref Target<Sim> targetToCompareBy = ref weaponEntityArray.CurrentLeadingCandidate;

            // Weapons with no available targets should continue
            if (targetToCompareBy == Target<Sim>.Unset)
            {
                // With no candidate, only non-permanent weapons keep firing, and the hold is
                // released so they can continue.
                if (!weapon.PermanentWeapon)
                {
                    weapon.ContinueIntentOnTargetlessExpiry();
                    // Required to continue into limbo
                    weaponEntityArray.AbandonHold = true;
                }
            }
            else if (weapon.PermanentWeapon)
            {
                // Choose by weapon's target
                if (weapon.Target == targetToCompareBy)
                {
                    weapon.UpdateFocusBearing(targetToCompareBy);
                }
                else
                {
                    // A permanent weapon that is not on the candidate is retargeted before its
                    // bearing is updated.
                    weapon.SetTarget(mHeightGridLayer, targetToCompareBy);
                    weapon.UpdateFocusBearing(targetToCompareBy);
                }
            }
            else
            {
                weapon.UpdateFocusBearing(targetToCompareBy);
            }
        }

        /// <summary>
        /// Every event ID other than FiredShot is treated as a spent round.
        /// </summary>
        private void TriggerWeaponEventResponse(Entity<Sim> weaponEntity, Weapon weapon, Data.WeaponTriggerEventID eventID)
        {
            var commander = weapon.Commander;
            Target<Sim> target = weapon.TriggerState.Target;
            Vector3 directionToTarget = weapon.TriggerState.DirectionToTarget;

            if (eventID == Data.WeaponTriggerEventID.FiredShot)
            {
                TriggerOnShotFiredAction(weaponEntity, weapon, commander, target, directionToTarget);
            }
            else
            {
                TriggerOnRoundExpendedAction(weaponEntity, weapon, commander, target, directionToTarget);
            }
        }

        /// <summary>
        /// Copies the trigger state into the context of every action thread of the weapon.
        /// </summary>
        private void TriggerOnShotFiredAction(Entity<Sim> weaponEntity, Weapon weapon, Entity<Sim> weaponCommander, Target<Sim> target, Vector3 directionToTarget)
        {
            for (var i = 0; i < weapon.ActionThreadIndices.Count; i++)
            {
                var threadIndex = weapon.ActionThreadIndices[i];
                var actionThread = mActionThreads.Internal_GetUnsafe(threadIndex);

                actionThread.ActionTriggerContext.Weapon = weapon;
                actionThread.ActionTriggerContext.Commander = weaponCommander;
                actionThread.ActionTriggerContext.Target = target;
                actionThread.ActionTriggerContext.DirectionToTarget = directionToTarget;
            }
        }

        private void FireProjectile(Entity<Sim> weaponEntity, Weapon weapon, Entity<Sim> firingCommander, Vector3 firingPosition, Target<Sim> target, EntityBlueprint projectileBlueprint)
        {
            firingPosition = UpdateFiringPositionToBoundBoneLocation(weaponEntity, weapon, firingPosition, target);
        }

        private void FireInstantHit(Entity<Sim> weaponEntity,
            Weapon weapon,
            Vector3 weaponPosition,
            Target<Sim> target,
            Vector3 targetPosition,
            Vector3 directionToTarget)
        {
            WeaponBehaviorLibrary.InitializeInstantHitEfffect(
                target,
                weapon.WeaponAttributes,
                weaponEntity,
                weapon,
                mHeightGridLayer,
                mDynamicMonolithicTri,
                mSchedulingContext,
                mGasRiskAreaTree,
                weaponPosition,
                targetPosition,
                directionToTarget
            );
        }

        private IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters> ActionTriggerer => this;

        /// <summary>
        /// Contexts come from a pool and are returned through Release; the parameters are
        /// overwritten on every reserve.
        /// </summary>
        WeaponActionTriggerContext IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters>.Reserve(
            WeaponActionTriggerParameters parameters)
        {
            var context = mActionTriggerContextPool.Reserve();
            context.Parameters = parameters;

            return context;
        }

        void IActionTriggerer<WeaponActionTriggerContext, WeaponActionTriggerParameters>.Release(WeaponActionTriggerContext actionTriggerContext)
        {
            mActionTriggerContextPool.Release(actionTriggerContext);
        }

        /// <summary>
        /// Random roll about the shot axis of 0 to 99, then an offset about Z of 1 to
        /// maxRandomAngleOffset. radius, height and scatterScalar are unused.
        /// </summary>
        private Vector3 CalculateScatterWithinCylinder(
            Vector3 incomingShotDirection,
            Real radius,
            Real height,
            Real scatterScalar,
            Real maxRandomAngleOffset)
        {
            incomingShotDirection = incomingShotDirection.Normalize();
            Real randomAngleOffset = GetRandomAngleOffset(maxRandomAngleOffset);

            // The unsafe variant is used; the input is normalised just above.
            var rotation = Quaternion.RotationBetweenUnsafe(incomingShotDirection, Vector3.UnitZ());

            // Max yaw angle
            rotation = rotation.RotateAround(incomingShotDirection, mRNG.Next(0, 100).MakeRealFromInt());
            rotation = rotation.RotateAround(Vector3.UnitZ(), randomAngleOffset);

            return rotation.Rotate(Vector3.UnitZ()).Normalize();
        }

        /// <summary>
        /// Next has an exclusive upper bound, so 10 gives 1 to 10 and 5 gives 1 to 5. Fractions of
        /// maxAngle are cut off.
        /// </summary>
        private Real GetRandomAngleOffset(Real maxAngle)
      => (mRNG.Next(0, (int)maxAngle.ToDouble()).MakeRealFromInt() + 1.0.MakeRealFromDouble());

        private Vector3 UpdateFiringPositionToBoundBoneLocation(Entity<Sim> weaponEntity, Weapon weapon, Vector3 firingPosition, Target<Sim> target)
        {
            return firingPosition;
        }

        // Draws the bound bone positions for debugging
        [Conditional("DEBUG")]
        private void BroadcastBoneBindings(Entity<Sim> weaponEntity, Vector3 hortizontalPivotPosition, Vector3 verticalPivotPosition, Vector3 muzzlePosition)
        {
            var position = weaponEntity.Orientation * hortizontalPivotPosition;

            DebugDraw.Arrow(weaponEntity.Position, weaponEntity.Position + position + new Vector3(0, 0, 50), 5000);

            position = weaponEntity.Orientation * verticalPivotPosition;

            DebugDraw.Line(weaponEntity.Position, weaponEntity.Position + position + new Vector3(0, 0, 50), 2500, 2500, 2500, 5);
            DebugDraw.Arrow(weaponEntity.Position, weaponEntity.Position + muzzlePosition, 50, 2000, 3000, 8000);

            position = weaponEntity.Orientation * muzzlePosition;

            DebugDraw.Arrow(weaponEntity.Position + position + new Vector3(0, 0, 50), 2500, 50, 20000);
        }

        /// <summary>
        /// Returns the first binding whose bone name matches the pivot; the position is local and
        /// has no orientation applied.
        /// </summary>
        private bool TryGetTurretPivot(Data.WeaponAttributes weaponAttributes, BindableBones pivotBone, out Vector3 localPivotPosition)
        {
            // Filter quaternions, no entity orientation applied
            // Caller should apply parentEntity.Orientation as necessary
            localPivotPosition = Vector3.Zero;

            var bindings = weaponAttributes.LocalBindings;

            foreach (var locbind in bindings)
            {
                if (weaponAttributes.BindableBoneNames[(int)locbind.BoundBone] != pivotBone)
                    continue;

                localPivotPosition = locbind.Position;
                return true;
            }

            localPivotPosition = Vector3.Zero;
            return false;
        }

        /// <summary>
        /// Cycles through muzzles modulo ModalRepeat; when the current muzzle bone is missing,
        /// falls back to Muzzle00 and the index does not advance.
        /// </summary>
        private Vector3 GetCurrentMuzzleForWeaponAndIncrement(Weapon weapon)
        {
            if (weapon.CurrentLocalSkeleton.TryGetValue((int)(BindableBones.Muzzle00 + weapon.CurrentMuzzleIndex), out var muzzleBone))
            {
                // A ModalRepeat of zero would throw here; the turret counterpart guards its own
                // count against zero.
                weapon.CurrentMuzzleIndex = (weapon.CurrentMuzzleIndex + 1) % weapon.WeaponAttributes.ModalRepeat;
                return muzzleBone.Position;
            }

            return weapon.CurrentLocalSkeleton.TryGetValue((int)BindableBones.Muzzle00, out muzzleBone) ? muzzleBone.Position : default;
        }

        private SkeletonInfo GetCurrentTurretForWeaponAndIncrement(Weapon weapon)
        {
            if (weapon.CurrentLocalSkeletons.TryGetValue(weapon.CurrentLocalSkeletonIndex, out var turretBone))
            {
                // Zero is treated as one turret, so the modulo never divides by zero.
                var count = weapon.WeaponAttributes.TurretRepeat == 0
                    ? 1
                    : weapon.WeaponAttributes.TurretRepeat;

                weapon.CurrentLocalSkeletonIndex = (weapon.CurrentLocalSkeletonIndex + 1) % count;
                return turretBone;
            }

            // When the indexed skeleton is missing, falls back to skeleton 0 and otherwise to the
            // default value.
            return weapon.CurrentLocalSkeletons.TryGetValue(0, out turretBone) ? turretBone : default;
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
        /// Same cycling and fallback as the overload above, but returns the whole bone.
        /// </summary>
        private BoneInfo GetCurrentMuzzleForWeaponAndIncrement(SkeletonInfo weaponSkeleton, Weapon weapon)
        {
            if (weaponSkeleton.TryGetValue((int)(BindableBones.Muzzle00 + weapon.CurrentMuzzleIndex), out var muzzleBone))
            {
                weapon.CurrentMuzzleIndex = (weapon.CurrentMuzzleIndex + 1) % weapon.WeaponAttributes.ModalRepeat;
                return muzzleBone;
            }

            return weaponSkeleton.TryGetValue((int)BindableBones.Muzzle00, out muzzleBone) ? muzzleBone : default;
        }

        /// <summary>
        /// Zero when the target has no WeaponTargetable component; shape is not used.
        /// </summary>
        private static Real GetApproximateTargetHeight(Entity<Sim> target, Shape shape)
        {
            var height = Real.Zero;

            if (target.TryGetComponent(out WeaponTargetable heightAbstraction))
            {
                height = heightAbstraction.HeightAbstraction;
            }

            return height;
        }

        #endregion
    }
}
