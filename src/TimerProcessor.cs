using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Inputs;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;
using static Carbon.Simulation.Data.HitCategory;

namespace Carbon.Simulation
{
    /// <summary>
    /// Advances every entity's timers each simulation step and stops or restarts weapon timers in
    /// response to gameplay events.
    /// </summary>
    public sealed class TimerProcessor : SimProcessorBase
    {
        #region EntityProcessor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            // Registers this processor with the process so it can be looked up there.
            entityProcess.Set(this);

            entityProcess.AddListener<GroupWeaponTriggersEvent>(this, GroupWeaponTriggersEventHandler);
            entityProcess.AddListener<MoveStateUpdateEvent>(this, MoveStateUpdateEventHandler);
            entityProcess.AddListener<HitEvent>(this, HitEventHandler);
            entityProcess.AddListener<EntityLifetimeStageEvent<Sim>>(this, EntityLifetimeStageEventHandler);
            entityProcess.AddListener<GroupEntityModeTransitionEvent>(this, GroupEntityModeTransitionEventHandler);

            // Registers the primary effect hit categories with the process.
            entityProcess.Set(HitCategory.GetPrimaryEffectCategories(), HitCategory.GetPrimaryEffectCategoryCount());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Removes the same five listeners that OnInitialize added; any listener added there
            // must also be removed here.
            entityProcess.RemoveListener<GroupWeaponTriggersEvent>(this, GroupWeaponTriggersEventHandler);
            entityProcess.RemoveListener<MoveStateUpdateEvent>(this, MoveStateUpdateEventHandler);
            entityProcess.RemoveListener<HitEvent>(this, HitEventHandler);
            entityProcess.RemoveListener<EntityLifetimeStageEvent<Sim>>(this, EntityLifetimeStageEventHandler);
            entityProcess.RemoveListener<GroupEntityModeTransitionEvent>(this, GroupEntityModeTransitionEventHandler);

            base.OnShutdown(entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess,
                                          IConsistencyRecord consistencyRecord)
        {
            // Runs ProcessTimers once for each entity through the cached delegate, which avoids a
            // new allocation on every step.
            EntityProcessor.Process(entityProcess, mProcessTimersDelegate, consistencyRecord);
        }

        #endregion

        #region Timer Evaluation

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTimers(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var timerComponent = entity.GetComponent<TimerComponent<Sim>>();

            using(var timers = timerComponent.Timers.GetScopedPoolObject())
            {
                var timersList = timers.Value;
                for(var timerIndex = 0; timerIndex < timersList.Count; timerIndex++)
                {
                    var timer = timersList[timerIndex];
                    // Every timer receives the same delta; inactive ones ignore it inside Tick.
                    timer.Tick(mDeltaTime);
                }
            }
        }

        #endregion

        #region Timer Event Handlers

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GroupWeaponTriggersEventHandler(GroupWeaponTriggersEvent ev)
        {
            // All triggering weapons in the group have their reload and ready-to-fire timers
            // cleared when the group fires.
            var groupWeaponsForPointerComponent = ev.Group.GetComponent<GroupWeaponsComponent>();

            var triggeringWeapons = groupWeaponsForPointerComponent.TriggeringWeapons;
            var triggerCount = triggeringWeapons.Count;
            for (var triggerIndex = 0; triggerIndex < triggerCount; triggerIndex++)
            {
                var weaponEntity = triggeringWeapons[triggerIndex];
                var weaponComponentGroup = weaponEntity.GetComponent<WeaponComponentGroup>();

                // NOTE: Our event is fired from a Service, and sometimes when
                // we fire that event, that service shuts down. This shutdown calls CollectEntity() 
                // for any entities that were created in that event, triggering the 90 Second Wipe.
                if(!weaponEntity.IsAlive)
                {
                    // A dead weapon is skipped before its timers are touched.
                    continue;
                }

                var timers = weaponComponentGroup.TimerCollection.GetScopedPoolObject();

                if(timers.Value.TryGet(TimerType.ActiveReload, out var weaponTimer))
                {
                    // Each timer type is optional on a weapon, so each lookup must be checked on
                    // its own.
                    weaponTimer.StopAndReset();
                }

                if(timers.Value.TryGet(TimerType.IdleReload, out weaponTimer))
                {
                    weaponTimer.StopAndReset();
                }

                if(timers.Value.TryGet(TimerType.ReadyToFire, out weaponTimer))
                {
                    weaponTimer.StopAndReset();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MoveStateUpdateEventHandler(MoveStateUpdateEvent ev)
        {
            var moveStateComponent = ev.Unit.GetComponent<MoveStateComponent>();
            // Acts only on the step where the unit leaves BlockedOn, not while it stays blocked.
            if (moveStateComponent.PreviousMoveStateType == MoveStateType.BlockedOn && moveStateComponent.NewMoveStateType != MoveStateType.BlockedOn)
            {
                if (ev.Unit.ContainsComponent<MoveAttributesComponent>())
                {
                    var moveAttributesComponent = ev.Unit.GetComponent<MoveAttributesComponent>();
                    var moveAttributes = moveAttributesComponent.MoveAttributes;
                    // A unit with the component but no attributes has nothing to reset.
                    if (moveAttributes == null)
                    {
                        return;
                    }

                    // Only units flagged to wait for ready-to-fire restart that wait after being
                    // unblocked.
                    if (moveAttributes.WaitReadyToFire)
                    {
                        var weaponPack = ev.Unit.GetComponent<UseWeaponPackComponent>().WeaponPack;
                        if (weaponPack != null)
                        {
                            var weaponEntityCount = weaponPack.WeaponEntities.Count;
                            for (var i = 0; i < weaponEntityCount; ++i)
                            {
                                var weaponEntity = weaponPack.WeaponEntities[i];
                                var weaponComponentGroup = weaponEntity.GetComponent<WeaponComponentGroup>();

                                var timers = weaponComponentGroup.TimerCollection.GetScopedPoolObject();
                                if(timers.Value.TryGet(TimerType.ReadyToFire, out var timer))
                                {
                                    // Restarts the ready-to-fire wait from zero for every weapon
                                    // in the pack.
                                    timer.StopAndReset();
                                }
                            }
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HitEventHandler(HitEvent ev)
        {
            // The validity check comes first, so the component lookup never runs on an invalid
            // target.
            if(ev.TargetEntity.IsValid && ev.TargetEntity.HasComponent<TimerComponent<Sim>>())
            {
                // NOTE: If primary effects create a stop timer.
                if (ev.Category == ePoolableHitEventCategory.StopEffects ||
                    ev.Category == ePoolableHitEventCategory.StopBuffEffects ||
                    ev.Category == ePoolableHitEventCategory.StopDebuffEffects)
                {
                    var timerComponent = ev.TargetEntity.GetComponent<TimerComponent<Sim>>();

                    var timers = timerComponent.Timers.GetScopedPoolObject();
                    if(timers.Value.TryGet(TimerType.StealthCooldown, out var stealthCooldown))
                    {
                        // Stop-effect hits clear stealth cooldown, cooldown and ready-to-fire
                        // together; each one is optional.
                        stealthCooldown.StopAndReset();
                    }

                    if(timers.Value.TryGet(TimerType.Cooldown, out var cooldown))
                    {
                        cooldown.StopAndReset();
                    }

                    if(timers.Value.TryGet(TimerType.ReadyToFire, out var readyToFire))
                    {
                        readyToFire.StopAndReset();
                    }                    
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Runs once when an entity finishes setup, so timers never start out with leftover
            // state.
            if (ev.LifetimeStage == EntityLifetimeStage.SetupComplete)
            {
                var entity = ev.Entity;
                // Entities that are not weapons have no weapon timers and are ignored.
                if (!entity.HasComponent<WeaponComponentGroup>())
                {
                    return;
                }

                var weaponComponentGroup = entity.GetComponent<WeaponComponentGroup>();

                var timers = weaponComponentGroup.TimerCollection.GetScopedPoolObject();
                
                if(timers.Value.TryGet(TimerType.EjectBrass, out var ejectBrassTimer))
                {
                    // Both brass-ejection and idle timers start out stopped and at zero.
                    ejectBrassTimer.StopAndReset();
                }

                if(timers.Value.TryGet(TimerType.Idle, out var idleTimer))
                {
                    idleTimer.StopAndReset();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GroupEntityModeTransitionEventHandler(GroupEntityModeTransitionEvent ev)
        {
            var previousEntityMode = ev.PreviousEntityMode;
            var newEntityMode = ev.NewEntityMode;

            // NOTE: if we're entering a mobile "deploy mode" silently cancel active reloads
            var groupSimType = Catalog.Gameplay.GetSimType(ev.Group);
            var gameAttributes = Catalog.Gameplay.GetGameAttributes(groupSimType);
            // Compares mode hashes. Entering Mobile cancels active reloads; leaving Mobile may
            // resume an idle reload.
            var enterProcessing = newEntityMode == gameAttributes.EntityMode.Mobile.Hash;
            var exitProcessing = previousEntityMode == gameAttributes.EntityMode.Mobile.Hash;

            // Transitions that neither enter nor leave Mobile leave the timers alone.
            if (!enterProcessing && !exitProcessing)
            {
                return;
            }

            var weapons = ev.Group.GetComponent<GroupWeaponsComponent>().Weapons;
            var numWeapons = weapons.Count;
            for (var i = 0; i < numWeapons; ++i)
            {
                var weapon = weapons[i];
                var weaponComponentGroup = weapon.GetComponent<WeaponComponentGroup>();

                var timers = weaponComponentGroup.TimerCollection.GetScopedPoolObject();
                if (!timers.Value.TryGet(TimerType.ActiveReload, out var activeReloadTimer))
                {
                    // Weapons without an active reload timer are skipped entirely, even if they
                    // have an idle reload timer.
                    continue;
                }

                if(timers.Value.TryGet(TimerType.IdleReload, out var idleReloadTimer))
                {
                    // The idle reload is always cleared first, so the Start below begins from
                    // zero.
                    idleReloadTimer.StopAndReset();
                }

                if (enterProcessing)
                {
                    // Entering Mobile drops any reload that is in progress, and its time is lost.
                    activeReloadTimer.StopAndReset();
                }
                else if (exitProcessing && !activeReloadTimer.IsActive && idleReloadTimer != null)
                {
                    // After leaving Mobile, an idle reload runs only when no active reload is
                    // running; the null check covers weapons without that timer.
                    idleReloadTimer.Start();
                }
            }
        }
        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static TimerProcessor()
        {
            // These label names are built once for all instances.
            sElapsedTimeLabel = "TimerProcessor_ProcessTimers";
            sTimerComponentLabel = "TimerComponent0";
        }

        #endregion

        #region Command Handlers

        /// <summary>
        /// Brass ejection and idle are mutually exclusive, so starting one stops the other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWeaponEjectRoundBegin(Entity<Sim> weaponEntity)
        {
            var weaponComponentGroup = weaponEntity.GetComponent<WeaponComponentGroup>();

            var timers = weaponComponentGroup.TimerCollection.GetScopedPoolObject();

            if(timers.Value.TryGet(TimerType.EjectBrass, out var timer))
            {
                timer.Start();
            }

            if(timers.Value.TryGet(TimerType.Idle, out var idleTimer))
            {
                // Stop also zeroes Idle, so idle time is measured again from the next
                // OnWeaponIdleBegin.
                idleTimer.Stop();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWeaponIdleBegin(Entity<Sim> weaponEntity)
        {
            var weaponComponentGroup = weaponEntity.GetComponent<WeaponComponentGroup>();

            var timers = weaponComponentGroup.TimerCollection.GetScopedPoolObject();

            if(timers.Value.TryGet(TimerType.EjectBrass, out var timer))
            {
                // Stop also zeroes EjectBrass, so each ejection round is timed from zero.
                timer.Stop();
            }

            if(timers.Value.TryGet(TimerType.Idle, out var idleTimer))
            {
                idleTimer.Start();
            }
        }

        #endregion

        #region Fields

        private static readonly Name sElapsedTimeLabel;
        private static readonly Name sTimerComponentLabel;
        /// <summary>
        /// The per-step time added to every active timer in ProcessTimers.
        /// </summary>
        private Real mDeltaTime;
        /// <summary>
        /// The delegate is cached, so DoProcess does not allocate a new one on every step.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTimersDelegate;

        #endregion
    }
}
