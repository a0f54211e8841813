/*
 * Base for ability states that are stateless and shared. Each derived type has one static
 * Instance, its Enter and Exit are sealed to do nothing, GetType reports the derived type, and the
 * checksum is the hash of that type's full name.
 */
namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.IO.Streams;
    using Carbon.Core.Numerics.Q64;

    public abstract class SingletonAbilityStateBase<
        TAbilityState> : AbilityStateBase
        where TAbilityState : SingletonAbilityStateBase<TAbilityState>, new()
    {
        /// <summary>
        /// Created once per closed generic type, which is why the new() constraint on TAbilityState
        /// is needed.
        /// </summary>
        public static readonly TAbilityState Instance = new TAbilityState();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void Enter(Entity<Sim> entity, AbilityStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void Exit(Entity<Sim> entity, AbilityStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override Type GetType()
        {
            return typeof(TAbilityState);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override int OnGetChecksum()
        {
            return Core.ReflectionTypeHelpers.GetType<TAbilityState>.kFullNameHashCode;
        }
    }
}
