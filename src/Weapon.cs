using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The weapon of a weapon entity and its state machine: the weapon states (idle, windup,
    /// eject round, cooldown, reload) run on it, and the counters they keep for its bursts and
    /// reloads live here, read through WeaponStatePayload.
    /// </summary>
    public class Weapon : WeaponComponentBase<Sim, Weapon>
    {
        public const bool kDefaultEnabled = true;
        const int kDefaultEnabledCount = 1;

        public WeaponStateBase CurrentState;

        public WeaponTargetDirtyStatus TargetDirtyStatus;

        public Real ProcessorTimeRemainingForTick;
        public bool BreakProcessingForTick;

        public bool TrackCycles;
        public int CurrentCycleCount;
        public int TargetCycleCount;

        public int CurrentTurret;
        public int CurrentMuzzle;

        public int EnabledCount;

        /// <summary>
        /// Whether the primary or leading weapon of its holder's weapon array.
        /// </summary>
        public bool PrimaryWeapon;
        public bool LeadingWeapon;

        /// <summary>
        /// Set by the processor each tick: the weapon is enabled and its target can be fired at.
        /// </summary>
        public bool EjectRequested;

        /// <summary>
        /// Bursts fired since the last reload; the weapon reloads after Frequency of them.
        /// </summary>
        public int CurrentBurst;
        public int ShotsFiredForBurst;
        public int TotalShotsFired;
        public Real BurstGraceAccumulator;

        /// <summary>
        /// Between a burst's start and its end (cooldown included).
        /// </summary>
        public bool IsBursting;
        public bool IsInBurstGrace;

        /// <summary>
        /// The weapon states count their time down only once it is initialized; a weapon starts
        /// initialized.
        /// </summary>
        public bool TimeInitialized = true;

        /// <summary>
        /// The time left in the weapon's current state when that state is shared by every weapon
        /// (a singleton state keeps no time of its own).
        /// </summary>
        public Real CurrentStateTimeRemaining;

        /// <summary>
        /// The broadcaster the weapon reports its bursts, shots and reloads through, set by the
        /// processor before the weapon's states tick.
        /// </summary>
        public IEventBroadcaster EventBroadcaster;

        /// <summary>
        /// Enable and disable requests act as a counter. The weapon fires only while the count is
        /// at least 1 and starts at 1.
        /// </summary>
        public bool Enabled => EnabledCount >= 1;
        public ActionBase OnShotFiredAction { get; private set; }
        public ActionBase OnShotHitAction { get; private set; }

        /// <summary>
        /// A weapon that fires continuously never needs to reload; any other is loaded until it
        /// has fired Frequency bursts.
        /// </summary>
        public bool IsLoaded => Attributes == null || Attributes.ContinuousFire || CurrentBurst < Attributes.Frequency;

        /// <summary>
        /// The state a burst begins with: windup when the weapon winds up, else ejecting rounds.
        /// </summary>
        public WeaponStateBase CurrentBurstCaliberState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (Attributes.EffectiveWindupTime > Real.Zero)
                {
                    var windupWeaponState = new WindupWeaponState();
                    windupWeaponState.Setup(Attributes.EffectiveWindupTime);
                    return windupWeaponState;
                }

                var ejectRoundWeaponState = new EjectRoundWeaponState();
                ejectRoundWeaponState.Setup(Attributes);
                return ejectRoundWeaponState;
            }
        }

        /// <summary>
        /// The state a finished burst goes on to: cooldown, which reports the burst's end.
        /// </summary>
        public WeaponStateBase CurrentBurstEndState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var cooldownWeaponState = new CooldownWeaponState();
                cooldownWeaponState.Setup(Attributes.EffectiveCooldownTime, 1);
                return cooldownWeaponState;
            }
        }

        /// <summary>
        /// The state of a weapon that has fired its bursts: reload.
        /// </summary>
        public WeaponStateBase CurrentReloadState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var reloadWeaponState = new ReloadWeaponState();
                reloadWeaponState.Setup(Attributes.EffectiveReloadTime);
                return reloadWeaponState;
            }
        }

        /// <summary>
        /// Whether the weapon entity is the targeting entity's weapon: the targeting entity is
        /// the weapon itself or its holder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WeaponMatchesTargetingEntity(Entity<Sim> weaponEntity, Entity<Sim> targetingEntity)
        {
            if (weaponEntity == targetingEntity)
            {
                return true;
            }

            var weapon = weaponEntity.GetComponent<Weapon>();
            return weapon != null && weapon.HolderEntity == targetingEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsEnabled()
        {
            return Enabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Weapon Reserve(WeaponAttributes attributes)
        {
            var wsm = Reserve();

            wsm.Attributes = attributes;
            wsm.EnabledCount = kDefaultEnabledCount;
            wsm.TimeInitialized = true;
            wsm.CurrentState = UninitializedWeaponState.Instance;

            InitializeOnShotFiredAction(wsm, attributes);
            InitializeOnShotHitAction(wsm, attributes);

            return wsm;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // The actions belong to the providers in the game data; they are only let go of here,
            // and Reserve looks them up again.
            OnShotFiredAction = null;
            OnShotHitAction = null;

            // Reset the state of the component

            base.OnPoolObjectReleased();

            Attributes = null;
            HolderEntity = Entity<Sim>.None;
            Target = Target<Sim>.None;

            CurrentState = default;

            TargetDirtyStatus = default;

            ProcessorTimeRemainingForTick = default;
            BreakProcessingForTick = default;

            TrackCycles = default;
            CurrentCycleCount = default;
            TargetCycleCount = default;

            CurrentTurret = default;
            CurrentMuzzle = default;

            EnabledCount = default;

            PrimaryWeapon = default;
            LeadingWeapon = default;
            EjectRequested = default;
            CurrentBurst = default;
            ShotsFiredForBurst = default;
            TotalShotsFired = default;
            BurstGraceAccumulator = default;
            IsBursting = default;
            IsInBurstGrace = default;
            TimeInitialized = true;
            CurrentStateTimeRemaining = default;
            EventBroadcaster = null;
        }

        /// <summary>
        /// The firing entity's action for a shot of this weapon that hits (FiringEntityOnHitAction).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitializeOnShotFiredAction(Weapon weapon, WeaponAttributes attributes)
        {
            ActionProviderBase onShotFiredActionProvider = attributes.FiringEntityOnHitAction?.Resolved;

            weapon.OnShotFiredAction = onShotFiredActionProvider?.Action;
        }

        /// <summary>
        /// The weapon's action on what its shot hits (OnHitAction); the damage itself is the hit's
        /// amount through the vitals, and the area of effect is run beside it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitializeOnShotHitAction(Weapon weapon, WeaponAttributes attributes)
        {
            ActionProviderBase onShotHitActionProvider = attributes.OnHitAction?.Resolved;

            weapon.OnShotHitAction = onShotHitActionProvider?.Action;
        }

        #region Burst, shot and reload reports (the weapon states call these)

        /// <summary>
        /// A burst begins: its shots are counted from zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBurstStarted(Entity<Sim> weaponEntity)
        {
            IsBursting = true;
            ShotsFiredForBurst = 0;
            BurstGraceAccumulator = Real.Zero;
            EventBroadcaster?.Post(WeaponBurstBeginEvent.GetEvent(weaponEntity));
        }

        /// <summary>
        /// The burst is over: it counts towards the bursts before a reload.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBurstEnded(Entity<Sim> weaponEntity)
        {
            if (!IsBursting)
            {
                return;
            }

            IsBursting = false;
            IsInBurstGrace = false;
            ++CurrentBurst;
            EventBroadcaster?.Post(WeaponBurstEndEvent.GetEvent(weaponEntity));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnterBurstGrace(Entity<Sim> weaponEntity)
        {
            IsInBurstGrace = true;
            EventBroadcaster?.Post(WeaponBurstGraceBeginEvent.GetEvent(weaponEntity));
        }

        /// <summary>
        /// One round leaves the weapon: the processor fires it at the weapon's target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EjectRound(Entity<Sim> weaponEntity)
        {
            EventBroadcaster?.Post(WeaponFiredShotEvent.GetEvent(weaponEntity, Target));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReloadRequested(Entity<Sim> weaponEntity)
        {
            WeaponHelper.TriggerEventResponse(weaponEntity, this, WeaponTriggerEventID.OnReloadBegin, EventBroadcaster);
        }

        /// <summary>
        /// The weapon is loaded again: its bursts are counted from zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReloaded(Entity<Sim> weaponEntity)
        {
            CurrentBurst = 0;
            WeaponHelper.TriggerEventResponse(weaponEntity, this, WeaponTriggerEventID.OnReloadEnd, EventBroadcaster);
        }

        #endregion
    }
}
