/*
 * Lets each weapon state type exist as one shared Instance, so no per-weapon data can live on the
 * state object; timing lives in the WeaponStatePayload passed to every call. Enter and Exit are
 * sealed and wrap the OnStateEnter and OnStateExit hooks. Enter first resets the remaining time
 * from GetMaxStateTime. GetType and the checksum depend only on the concrete type, so every weapon
 * in the same state reports the same values.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    public abstract class SingletonWeaponStateBase<TWeaponState> : WeaponStateBase where TWeaponState : SingletonWeaponStateBase<TWeaponState>, new()
    {
        public static readonly TWeaponState Instance = new TWeaponState();
        
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void Enter(Entity<Sim> entity, WeaponStatePayload payload)
        {
            Weapon weapon = payload.WeaponStateMachine;

            // Set before OnStateEnter runs, so the hook already sees the fresh timer.
            payload.CurrentStateTimeRemaining = GetMaxStateTime(weapon.Attributes);

            OnStateEnter(entity, payload);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void Exit(Entity<Sim> entity, WeaponStatePayload payload)
        {
            OnStateExit(entity, payload);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected sealed override void AdvanceStateTime(WeaponStatePayload payload, Real processorTimeRemaining)
        {
            // The step is capped by the time left, so the timer stops at zero. With 0.5 left and 2
            // available, delta is 0.5 and 0 remains; with 3 left and 2 available, 1 remains.
            Real delta = Real.Min(payload.CurrentStateTimeRemaining, processorTimeRemaining);

            payload.CurrentStateTimeRemaining -= delta;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override Type GetType()
        {
            // Reports the concrete state type; WeaponMatchesTargetingEntityPredicate compares this
            // result against typeof(UninitializedWeaponState).
            return typeof(TWeaponState);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected sealed override int OnGetChecksum()
        {
            int upper = ReflectionTypeHelpers.GetType<WeaponStateBase>.kFullNameHashCode;
            int lower = ReflectionTypeHelpers.GetType<TWeaponState>.kFullNameHashCode;

            // XOR of the two type-name hashes; the leading 0 changes nothing.
            return unchecked(0 ^ upper ^ lower);
        }


        /// <summary>
        /// How long the state lasts at most from its entry; a shared state lasts no set time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual Real GetMaxStateTime(WeaponAttributes weaponAttributes)
        {
            return Real.Zero;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnStateEnter(Entity<Sim> entity, WeaponStatePayload payload)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnStateExit(Entity<Sim> entity, WeaponStatePayload payload)
        {
        }
    }
}
