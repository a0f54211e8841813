using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Ability state used to model the casting of an ability, for a fixed
	/// duration.
	/// </summary>
	[PooledType]
	public sealed class CastAbilityState : AbilityStateBase, IReleasable
	{
		private Real mCastTime;

		/// <summary>
		/// DEPRECATED
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public CastAbilityState()
			: base()
		{
		}
		
		/// <summary>
		/// Initialize with data.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Setup(Real castTime)
		{
            mCastTime = castTime;
		}

		/// <summary>
		/// Release with pooling system.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IReleasable.Release()
		{
            // Every field is reset so that a pooled instance carries nothing over into its next
            // use.
            mCastTime = Real.Zero;
		}

		/// <summary>
		/// Type representing this ability state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Type GetType()
		{
			return typeof(CastAbilityState);
		}
		

		/// <summary>
		/// Key for resolving an enum flag from this state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override AbilityStateFlags GetStateFlag()
		{
			return AbilityStateFlags.Cast;
		}

		/// <summary>
		/// Enter this state, by starting the cast time.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Enter(Entity<Sim> entity, AbilityStatePayload payload)
		{
			// The base ticks the cast time down; OnTickState runs once it has passed.
			InitTimeRemaining(mCastTime, mCastTime, payload);
		}

		/// <summary>
		/// Exit this state; the cast time is over.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Exit(Entity<Sim> entity, AbilityStatePayload payload)
		{
			ResetTimeInitialized(payload);
		}

		/// <summary>
		/// Tick this state once the cast time has passed: the ability becomes active. Once cast
		/// time has started, nothing but the caster's death cancels it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
		{
			var activatedState = AbilityUtility.ReserveState<ActivatedAbilityState>(payload.AbilityStatePools);
			activatedState.Setup();
			return activatedState;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override int OnGetChecksum()
		{
			unchecked
			{
				int checksum = GetType().GetHashCode();
				checksum = checksum * 31 + mCastTime.GetChecksum();
				return checksum;
			}
		}
	} // class CastAbilityState
} // namespace Carbon.Simulation
