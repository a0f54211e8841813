using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Shared singleton state with no timer of its own; it waits for cast input and passes control
    /// to casting.
    /// </summary>
    public sealed class IdleAbilityState : SingletonAbilityStateBase<IdleAbilityState>
    {
        /// <summary>
        /// TransitionStates reports this flag as the from or to state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityStateFlags GetStateFlag()
        {
            return AbilityStateFlags.Idle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
        {
            // Idle means there is no casting and no cooldown: we are free to use the described ability.
            // Therefore we're always safe and current to process cast input.

            switch (payload.Ability.InUseCastInput.UseInput())
            {
                // UseInput consumes the pending input, so a Begin starts casting only once.
                case AbilityCastInput.InputAction.Begin:
                    return AbilityUtility.BeginCasting(entity, payload);

                case AbilityCastInput.InputAction.End:
                case AbilityCastInput.InputAction.None:
                // End and None have no effect while idle, and the ability stays in this state,
                // unless an order for it waits for its caster to get in range: it approaches.
                default:
                    return ApproachAbilityState.IsApproachRequested(entity, payload)
                        ? ApproachAbilityState.Instance
                        : this;
            }
        }
    }
}
