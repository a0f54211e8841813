using System;
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;

namespace Carbon.Simulation
{
	/// <summary>
	/// Concrete pooled ability order with no state beyond its base class.
	/// </summary>
	public sealed class AbilityOrder : AbilityOrderBase
	{
		/// <summary>
		/// MANDATORY CONSTRUCTOR
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public AbilityOrder()
		{

		}

		/// <summary>
		/// An order of the ability for one caster at one target, issued by the caster's commander.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public AbilityOrder(Carbon.Core.Entities.Entity<Sim> caster, Data.AbilityAttributes ability, Target<Sim> target)
		{
			IssuingCommander = caster.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : caster;
			Ability = ability;
			IssuedToEntities.Add(caster);
			Targets.Add(target);
		}

		/// <summary>
		/// Raised when the order is taken into its caster's queue (with the order the queue holds),
		/// and when it is fulfilled.
		/// </summary>
		public event AbilityOrderInitialisedDelegate Initialised;

		public event AbilityOrderFulfilledDelegate Fulfilled;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RaiseInitialised(AbilityOrder queuedOrder)
		{
			Initialised?.Invoke(queuedOrder);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RaiseFulfilled(AbilityOrderFulfillmentStatus fulfillmentStatus, Data.AbilityAttributes ability)
		{
			Fulfilled?.Invoke(fulfillmentStatus, ability);
		}
	}
}
