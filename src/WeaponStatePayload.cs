using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the weapons processor hands a weapon state for one tick. The weapon is the state
    /// machine: what the states count for a weapon (bursts, shots, grace, reload) is kept on it, so
    /// a copy of the payload reads and writes the same values.
    /// </summary>
    public struct WeaponStatePayload
    {
        public readonly Weapon WeaponStateMachine;
        public readonly IEventBroadcaster EventBroadcaster;

        public readonly PoolManager WeaponStatePools;

        /// <summary>
        /// The length of the processor's tick.
        /// </summary>
        public readonly Real DeltaTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponStatePayload(Weapon weaponStateMachine, IEventBroadcaster eventBroadcaster, PoolManager weaponStatePools)
            : this(weaponStateMachine, eventBroadcaster, weaponStatePools, Real.Zero)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponStatePayload(Weapon weaponStateMachine, IEventBroadcaster eventBroadcaster, PoolManager weaponStatePools, Real deltaTime)
        {
            WeaponStateMachine = weaponStateMachine;
            EventBroadcaster = eventBroadcaster;

            WeaponStatePools = weaponStatePools;
            DeltaTime = deltaTime;
        }

        /// <summary>
        /// The weapon's attributes (the states read them as cached and as raw attributes alike).
        /// </summary>
        public WeaponAttributes CachedWeaponAttributes => WeaponStateMachine.Attributes;
        public WeaponAttributes RawWeaponAttributes => WeaponStateMachine.Attributes;

        public bool EjectRequested => WeaponStateMachine.EjectRequested;

        public int CurrentBurst
        {
            get => WeaponStateMachine.CurrentBurst;
            set => WeaponStateMachine.CurrentBurst = value;
        }

        public int ShotsFiredForBurst
        {
            get => WeaponStateMachine.ShotsFiredForBurst;
            set => WeaponStateMachine.ShotsFiredForBurst = value;
        }

        public int TotalShotsFired
        {
            get => WeaponStateMachine.TotalShotsFired;
            set => WeaponStateMachine.TotalShotsFired = value;
        }

        public Real BurstGraceAccumulator
        {
            get => WeaponStateMachine.BurstGraceAccumulator;
            set => WeaponStateMachine.BurstGraceAccumulator = value;
        }

        public bool TimeInitialized
        {
            get => WeaponStateMachine.TimeInitialized;
            set => WeaponStateMachine.TimeInitialized = value;
        }

        /// <summary>
        /// The time left in a shared (singleton) state, which keeps no time of its own.
        /// </summary>
        public Real CurrentStateTimeRemaining
        {
            get => WeaponStateMachine.CurrentStateTimeRemaining;
            set => WeaponStateMachine.CurrentStateTimeRemaining = value;
        }

        /// <summary>
        /// The weapon is prepared to fire again after a reload: it starts counting its bursts
        /// and shots anew.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Prepare(Entity<Sim> weaponEntity, WeaponAttributes weaponAttributes)
        {
            WeaponStateMachine.CurrentBurst = 0;
            WeaponStateMachine.ShotsFiredForBurst = 0;
            WeaponStateMachine.BurstGraceAccumulator = Real.Zero;
        }
    }
}
