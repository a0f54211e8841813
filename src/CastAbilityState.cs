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
		private readonly Collection<InventoryInvoice<Sim>> mPaidInvoices;

		/// <summary>
		/// DEPRECATED
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public CastAbilityState()
			: base()
		{
            mPaidInvoices = new Collection<InventoryInvoice<Sim>>(7);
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
            // The paid copies are records of this cast only; they go back to their pool with it.
            InventoryInvoice<Sim>.Release(mPaidInvoices);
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
		/// Tick this state, by checking whether the state transition criteria
		/// have been met.
		/// Once the cast time has passed, the cast input's activation invoices are paid and the
		/// ability becomes active. Once cast time has started, nothing but the caster's death, or
		/// payers that can no longer pay the invoices, cancels it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
		{
			var ability = payload.Ability;
			var abilityCastInput = ability.InUseCastInput;

			AbilityStateBase exitState;
			if(ValidateInterruption(entity, payload, out exitState))
			{
				return exitState;
			}

			var releasePurchase = false;
			for(var i = 0; i < abilityCastInput.ActivationInvoices.Count; ++i)
			{
				var activationInvoice = abilityCastInput.ActivationInvoices[i];
				// One paid copy is kept for each invoice its payer pays.
				if(payload.GameAttributes.EnqueueProductionInvoices(activationInvoice.Recipient, activationInvoice.Costs, mPaidInvoices) != ProductionEnqueueResult.Success)
				{
					continue;
				}
				releasePurchase = true;
			}
            // releasePurchase is true only if at least one transaction was taken.
            // The input's invoices are then used up.
            if(releasePurchase)
            {
                InventoryInvoice<Sim>.Release(abilityCastInput.ActivationInvoices);
            }

			var activatedState = AbilityUtility.ReserveState<ActivatedAbilityState>(payload.AbilityStatePools);
			activatedState.Setup();
			return activatedState;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override int OnGetChecksum()
		{
			unchecked
			{
				int checksum = ReflectionTypeHelpers.GetType<CastAbilityState>.kFullNameHashCode;
				checksum = checksum * 31 + mCastTime.GetChecksum();
				for(int i = 0; i < mPaidInvoices.Count; ++i)
				{
					checksum = checksum * 31 + mPaidInvoices[i].GetChecksum();
				}
				return checksum;
			}
		}

		/// <summary>
		/// Check if the cast should be interrupted, and to what we should
		/// transition instead if so.
		/// A cast whose activation invoices their payers can no longer pay ends without
		/// activating, its order failed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateInterruption(Entity<Sim> entity, AbilityStatePayload payload, out AbilityStateBase exitState)
		{
			var ability = payload.Ability;
			var abilityCastInput = ability.InUseCastInput;
			// The check takes a copy of the invoices, emptied as it goes; the paid copies are
			// made after it.
			InventoryInvoice<Sim>.Copy(mPaidInvoices, abilityCastInput.ActivationInvoices);
			bool castConditionsMet = AbilitySimHelpers.ValidateAbilityWithInvoices(payload.GameAttributes, abilityCastInput.IssuingCommander, entity, abilityCastInput.Targets, ability, AbilityRequirementsFilter.ActivationCost, abilityCastInput.ManualInput, mPaidInvoices);
			InventoryInvoice<Sim>.Release(mPaidInvoices);
			// A non-null exitState is what ends the cast.
			exitState = null;
			if(castConditionsMet)
			{
				return false;
			}

			AbilityOrder abilityOrder = AbilityOrderHelper.GetAbilityOrder(entity, abilityCastInput.AbilityOrderID, true, false);
			if(abilityOrder != null && abilityOrder.CompletedStatus == AbilityOrderFulfillmentStatus.None)
			{
				abilityOrder.CompletedStatus = AbilityOrderFulfillmentStatus.AllFailure;
			}
			abilityCastInput.Clear();
			exitState = CooldownAbilityState.GetPostCooldownState(ability.AutocastActive);
			if(exitState != null)
			{
				return true;
			}
			return false;
		}
	} // class CastAbilityState
} // namespace Carbon.Simulation
