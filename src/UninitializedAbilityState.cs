namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Constants;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.IO.Streams;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Pooling;
    using Carbon.Simulation.Data.Presentation;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Pooled starting state for an ability that replaces itself on its first tick. Unlike
    /// singleton states it carries per-use data, so each use needs its own instance.
    /// </summary>
    [PooledType]
    public sealed class UninitializedAbilityState : AbilityStateBase, IReleasable
    {
        /// <summary>
        /// Set by Setup and reset to false on release, so a reused instance never inherits an
        /// earlier autocast choice.
        /// </summary>
        bool mAutocastOnInit;
        /// <summary>
        /// Flag mask tested together with autocastOnInit before any autocast event is sent.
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
            this.mAutocastOnInit = autocastOnInit;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IReleasable.Release()
        {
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
            // the check is opportunistic - AbilityEffects don't have this PlayerDataColumns
            if (entity.HasPlayerData(PlayerDataColumns.AbilityPresSystem))
            {
                var abilityPresComponent = entity.GetPlayerData(PlayerDataColumns.AbilityPresSystem);
                var index = payload.Ability.Object.GetIndex();
                var previewComponent = abilityPresComponent.GetAbilityPreviewData(index);
                // The preview may be absent. When present, leaving this state marks its initial
                // validity false.
                previewComponent?.UpdateInitialValidity(false);
            }
        }

        /// <summary>
        /// Never returns itself directly; every branch of GetInitialState yields another state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
        {
            // Break out of the uninitialized state into the correct state.
            return GetInitialState(entity, payload, this.mAutocastOnInit);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            return GetType().GetHashCode();
        }

        // We just got activated, so we need to update our state based on our current conditions.
        // Figure out what our initial state should be.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AbilityStateBase GetInitialState(
            Entity<Sim> abilityOwner, AbilityStatePayload payload, bool autocastOnInit)
        {
            // Forced, force and standard abilities go straight to their next state and never touch
            // autocast. Only the default arm can send the autocast event.
            switch (payload.Ability.Object)
            {
                // If we are a forced ability.
                case ForcedAbility forcedAbility:
                {
                    // Force abilities should directly tick on a state.
                    // The initial state should not be approach, preemptive move
                    // shouldn't be set through initialization.
                    // This means we can transition immediately to the correct state.
                    var targetPriority = TargetPriority.Invalid;
                    var ac = payload.AbilitySystemComponent;
                    // Only forced abilities also pass AbilityToForceTarget.
                    return forcedAbility.GetNextState(
                        abilityOwner, targetPriority, ac.CurrentCasterState, payload.AbilityTarget, ac.AbilityToForceTarget);
                }
                // If we are a force ability.
                case ForceAbility forceAbility:
                {
                    // The initial state should not be approach, since in that case we should enter another ability
                    // from our command queue but we're just transitioning out of our ability state.
                    var targetPriority = TargetPriority.Invalid;
                    var ac = payload.AbilitySystemComponent;
                    return forceAbility.GetNextState(
                        abilityOwner, targetPriority, ac.CurrentCasterState, payload.AbilityTarget);
                }
                case StandardAbility standardAbility:
                {
                    // The initial state should not be approach, since in that case we should enter another ability
                    // from our command queue but we're just transitioning out of our ability state.
                    var targetPriority = TargetPriority.Invalid;
                    var ac = payload.AbilitySystemComponent;
                    return standardAbility.GetNextState(
                        abilityOwner, targetPriority, ac.CurrentCasterState, payload.AbilityTarget);
                }
                default:
                {
                    // None and Unknown ability types get hold position with no autocast event.
                    if (payload.Ability.Type is not (AbilityType.None or AbilityType.Unknown))
                    {
                        InitializeAutocastForAbility(
                            payload.Ability.Object, autocastOnInit, abilityOwner, abilityOwner.Vault.EventBroadcaster);
                    }

                    return HoldPositionState.Instance;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeAutocastForAbility(
            Ability ability, bool autocastOnInit, Entity<Sim> abilityOwner, IEventBroadcaster eventBroadcaster)
        {
            // Both autocastOnInit and the flag mask must hold; otherwise no event is sent.
            if (autocastOnInit && ability.HasFlag(kAutocastOnInitFlags))
            {
                Real abilityAutocastCharge;
                // The charge comes from a single runtime record, or, for NetworkList abilities,
                // from the list entry at Attributes.Index. Without runtime data the ability counts
                // as fully charged (AutocastMaxCharge).
                if (!ability.HasFlag(AbilityAutocastFlags.NetworkList))
                {
                    abilityAutocastCharge
                        = abilityOwner.HasNetworkData(ability.Attributes.EntityRuntimeDataColumn)
                        ? abilityOwner.GetNetworkData(ability.Attributes.EntityRuntimeDataColumn).AutocastCharge
                        : ability.AutocastMaxCharge;
                }
                else
                {
                    abilityAutocastCharge
                        = abilityOwner.HasNetworkDataList(ability.Attributes.EntityRuntimeDataColumn)
                            ? abilityOwner.
                                GetNetworkDataList(ability.Attributes.EntityRuntimeDataColumn)[ability.Attributes.Index]
                                .AutocastCharge
                            : ability.AutocastMaxCharge;
                }

                // Autocast starts active only when the charge is strictly above the threshold. A
                // charge equal to it starts inactive.
                var eventInstance = SetAbilityAutocastStateEvent.GetEvent(
                    abilityOwner,
                    ability.Attributes,
                    abilityAutocastCharge > GameplayConstants.kAutocastChargeTickThreshold);

                eventBroadcaster.Broadcast(eventInstance);
            }
        }
    }
}
