using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;


namespace Carbon.Simulation
{
	/// <summary>
	/// Ability state representing periods where an ability is locked, and
	/// therefore not available for use.
	/// </summary>
	public sealed class LockedAbilityState : SingletonAbilityStateBase<LockedAbilityState>
	{
		/// <summary>
		/// Key for resolving an enum flag from this state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override AbilityStateFlags GetStateFlag()
		{
			return AbilityStateFlags.Locked;
		}

		/// <summary>
		/// Tick this state. A locked ability does not transition by itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
		{
			// Null means stay in this state; only an outside change can unlock the ability.
			return null;
		}
	} // class LockedAbilityState
} // namespace Carbon.Simulation
