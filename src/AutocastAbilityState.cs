using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;


namespace Carbon.Simulation
{
	/// <summary>
	/// Ability state representing periods where an ability is available for
	/// automated usage. That is, it is available for use, while the ability's
	/// autocast is enabled.
	/// </summary>
	public sealed class AutocastAbilityState : SingletonAbilityStateBase<AutocastAbilityState>
	{
		/// <summary>
		/// Key for resolving an enum flag from this state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override AbilityStateFlags GetStateFlag()
		{
			return AbilityStateFlags.Autocast;
		}

        /// <summary>
        /// Tick this state, to check auto-casting conditions, and return
        /// whether a transition state should occur.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
        {
            var ability = payload.Ability;
            // Autocast switched off: the ability goes back to waiting for cast input.
            if(!ability.AutocastNext)
            {
                return IdleAbilityState.Instance;
            }
            // The ability stays available to cast input, as it is when idle.
            if(ability.InUseCastInput.UseInput() == AbilityCastInput.InputAction.Begin
                || SatisfyAutocastAbilityOrderRequirements(entity, payload))
            {
                var castAbilityState = AbilityUtility.BeginCasting(entity, payload);
                return castAbilityState;
            }
            return null;
        }

        /// <summary>
        /// Perform utility "Are requirements of ability order met?" check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfyAutocastAbilityOrderRequirements(Entity<Sim> entity, AbilityStatePayload payload)
        {
            var ability = payload.Ability;
            // Autocast must be enabled before anything else is checked, so a disabled autocast
            // never reaches the cast conditions.
            if(!ability.AutocastActive)
            {
                return false;
            }

            // Cooldown and activation cost are left out, so autocast waits only on the other
            // conditions.
            return
                AbilitySimHelpers.ValidateAbility(
                    payload.GameAttributes,
                    CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity),
                    entity,
                    ability.InUseCastInput.Targets,
                    ability,
                    AbilityRequirementsFilter.AllActivation
                        & ~AbilityRequirementsFilter.Cooldown
                        & ~AbilityRequirementsFilter.ActivationCost,
                    false);
        }
	} // class AutocastAbilityState
} // namespace Carbon.Simulation
