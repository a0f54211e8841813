/*
 * A pooled ability state that lasts one tick and then hands the ability to its real starting
 * state. Setup records whether autocast should be switched on at init. On tick, a non-passive
 * ability with that record set and both kAutocastOnInitFlags bits in its attributes posts
 * SetAbilityAutocastStateEvent with autocast on. The tick then returns AutocastAbilityState when
 * the ability's AutocastActive is true, else IdleAbilityState. Release clears the recorded choice.
 */
namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Pooling;
    using Carbon.Simulation.Data;

    [PooledType]
    public sealed class UninitializedAbilityState : AbilityStateBase, IReleasable
    {
        bool mAutocastOnInit;
        /// <summary>
        /// Both bits must be set: with Autocast alone, the masked value equals Autocast, not this
        /// constant, and the test fails.
        /// </summary>
        public const AbilityAutocastFlags kAutocastOnInitFlags
            = AbilityAutocastFlags.Autocast | AbilityAutocastFlags.AutocastEnabledOnSpawn;

        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UninitializedAbilityState()
        {
            this.mAutocastOnInit = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(bool autocastOnInit)
        {
            // The value is read on the state's first tick; without a call it stays false.
            this.mAutocastOnInit = autocastOnInit;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IReleasable.Release()
        {
            // Resets the setup choice so a state taken again is false until Setup runs.
            this.mAutocastOnInit = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetType()
        {
            return typeof(UninitializedAbilityState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityStateFlags GetStateFlag()
        {
            return AbilityStateFlags.Uninitialized;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, AbilityStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> entity, AbilityStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
        {
            // Break out of the uninitialized state into the correct state.
            return GetInitialState(entity, payload, this.mAutocastOnInit);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            // Only the type name feeds the checksum, so mAutocastOnInit does not change it.
            return Core.ReflectionTypeHelpers.GetType<UninitializedAbilityState>.kFullNameHashCode;
        }

        // We just got activated, so we need to update our state based on our current conditions.
        // Figure out what our initial state should be.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AbilityStateBase GetInitialState(
            Entity<Sim> abilityOwner, AbilityStatePayload payload, bool autocastOnInit)
        {
            // Passive abilities take no input and send no autocast event; the others may start
            // autocasting.
            if (payload.Ability.Attributes.CastType != AbilityCastType.Passive)
            {
                // The event is posted before AutocastActive is read below.
                InitializeAutocastForAbility(
                    payload.Ability, autocastOnInit, abilityOwner, payload.EventBroadcaster);
            }

            // An ability whose autocast is already active starts looking for its automatic cast;
            // any other waits for cast input.
            return payload.Ability.AutocastActive
                ? AutocastAbilityState.Instance
                : IdleAbilityState.Instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeAutocastForAbility(
            Ability ability, bool autocastOnInit, Entity<Sim> abilityOwner, IEventBroadcaster eventBroadcaster)
        {
            // Example: Setup(false), as ApproachAbilityState uses, posts nothing whatever the
            // flags; Setup(true) with both flags set posts one event.
            if (autocastOnInit && (ability.Attributes.AutocastFlags & kAutocastOnInitFlags) == kAutocastOnInitFlags)
            {
                var eventInstance = SetAbilityAutocastStateEvent.GetEvent(
                    abilityOwner,
                    ability.Attributes,
                    true);

                // The request goes out through the payload's broadcaster; this method does not
                // change the ability itself.
                eventBroadcaster.Post(eventInstance);
            }
        }
    }
}
