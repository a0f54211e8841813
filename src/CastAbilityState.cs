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
            mOwner = null;
            mPayload = null;
            mCastTime = Real.Zero;
            // The collection is cleared without releasing its invoices; only OnTickState releases
            // them.
            mPaidInvoices.Clear();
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
		/// Enter this state, by notifying of the new state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Enter(Entity<Sim> entity, AbilityStatePayload payload)
		{
			var abilityAttrs = payload.AbilityAttributes;
			var ability = entity.GetAbility(abilityAttrs.AbilityID);
			ability.SetTime(0);
			abilityAttrs.ApplyStateEffects(GetStateFlag(), entity, Broadcaster);
		}

		/// <summary>
		/// Exit this state, by terminating any effects belonging to the current
		/// ability state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Exit(Entity<Sim> entity, AbilityStatePayload payload)
		{
			var abilityAttrs = payload.AbilityAttributes;
			var ability = entity.GetAbility(abilityAttrs.AbilityID);
			
			abilityAttrs.TerminateCurrentStateEffects();
            
            // State effects are applied again on exit, right after the current ones are
            // terminated.
            abilityAttrs.ApplyStateEffects(GetStateFlag(), entity, Broadcaster);

			var abilityCastInput = ability.GetAbilityCastInput();
			var releasePurchase = false;
			for(var i = 0; i < ability.ActivationInvoices.Count; ++i)
			{
				// Only the first activation invoice is processed; the loop exits when it reaches
				// the second.
				if(i > 0)
				{
					break;
				}
				var activationInvoice = ability.ActivationInvoices[i];
				var effectTargetInfo = abilityAttrs.EffectTargetInfo;
				foreach(var target in abilityCastInput.Targets)
				{
					// One copy of the invoice is kept for each target whose transaction is taken;
					// these paid copies are what cause the effects to be applied on the next tick.
					if(!activationInvoice.Purchase.TakeTransaction(Real.Zero, effectTargetInfo.CastSuccess))
					{
						continue;
					}
					mPaidInvoices.Add(activationInvoice.Copy());
					releasePurchase = true;
				}
			}
            // releasePurchase is true only if at least one transaction was taken.
            ability.ClearActivationInvoices(releasePurchase);
			
			var informationProvider = payload.GameAttributes.InformationProvider;
			var abilityCastInputRemoteState = informationProvider.GetAbilityCastInputRemoteState(entity);
			abilityCastInputRemoteState.SetActivationInputTargets(entity, ability.AbilityAttributes.AbilityID, abilityCastInput);
		}

		/// <summary>
		/// Tick this state, by checking whether the state transition criteria
		/// have been met.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime)
		{
			var ability = entity.GetAbility(payload.AbilityAttributes.AbilityID);
			// Effects are applied once per cast. Clearing the paid invoices stops them from being
			// applied again on later ticks.
			if(mPaidInvoices.Count > 0)
			{
				var ownerEntity = ability.OwnerEntity;
				payload.AbilityAttributes.ApplyEffects(ownerEntity, entity, Broadcaster);
				for(int i = 0; i < mPaidInvoices.Count; ++i)
				{
					mPaidInvoices[i].Release();
				}
				mPaidInvoices.Clear();
				
				var abilityCastInput = ability.GetAbilityCastInput();
				var informationProvider = payload.GameAttributes.InformationProvider;
				var abilityCastInputRemoteState = informationProvider.GetAbilityCastInputRemoteState(entity);
				abilityCastInputRemoteState.ClearActivationInputTargets(entity, ability.AbilityAttributes.AbilityID, abilityCastInput);
			}
			// A cast time of zero keeps the cast state and never checks for interruption.
			if(mCastTime == 0)
			{
				return null;
			}
			// ConsumeTime writes the remaining cast time back into mCastTime, and that value is
			// part of the checksum.
			ability.ConsumeTime(deltaTime, out mCastTime);

			AbilityStateBase exitState;
			if(ValidateInterruption(entity, payload, out exitState))
			{
				return exitState;
			}
			return null;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override int OnGetChecksum()
		{
			unchecked
			{
				int checksum = base.OnGetChecksum();
				checksum = checksum * 31 + mCastTime.GetChecksum();
				checksum = checksum * 31 + mPaidInvoices.GetChecksum();
				return checksum;
			}
		}

		/// <summary>
		/// Check if the cast should be interrupted, and to what we should
		/// transition instead if so.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ValidateInterruption(Entity<Sim> entity, AbilityStatePayload payload, out AbilityStateBase exitState)
		{
			var abilityAttrs = payload.AbilityAttributes;
			var castState = abilityAttrs.GetToSharedAbilityState(typeof(CastAbilityState));
			
			var ability = entity.GetAbility(abilityAttrs.AbilityID);
			// A non-null exitState from GetConditionalState is what ends the cast.
			ability.GetConditionalState(castState, payload.GameAttributes, out exitState);

			if(exitState != null)
			{
				return true;
			}
			return false;
		}
	} // class CastAbilityState
} // namespace Carbon.Simulation
