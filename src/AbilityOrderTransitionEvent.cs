using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using JetBrains.Annotations;

namespace Carbon.Simulation
{
	/// <summary>
	/// Event used to inform ability logic of changed activation, toggle, or
	/// cooldown state of an ability.
	/// </summary>
	public sealed class AbilityOrderTransitionEvent : ExternalEvent<AbilityOrderTransitionEvent>
	{
		/// <summary>
		/// The entity that cast the ability.
		/// </summary>
		public Entity<Sim> CasterEntity { get; [UsedImplicitly] private set; }
		
		/// <summary>
		/// The identifier that can be used to obtain the ability order object in
		/// the caster entity's ability order collection.
		/// </summary>
		public ID<IAbilityOrderID> AbilityOrderID { get; [UsedImplicitly] private set; }

		/// <summary>
		/// The ability that is changing state.
		/// </summary>
		public AbilityAttributes Ability { get; [UsedImplicitly] private set; }

		/// <summary>
		/// The target that was acquired and used to cast the ability order.
		/// </summary>
		public Target<Sim> Target { get; [UsedImplicitly] private set; }

		/// <summary>
		/// The entity that controls the group the ability caster entity belongs
		/// to, and which will be charged any costs.
		/// </summary>
		public Entity<Sim> ActivationGroupOwner { get; [UsedImplicitly] private set; }

		/// <summary>
		/// The state the ability is transitioning to.
		/// </summary>
		public AbilityOrderStatus ToState { get; [UsedImplicitly] private set; }

		/// <summary>
		/// Clone this ability order state transition event.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override AbilityOrderTransitionEvent Clone()
		{
			// The copy is built from the same six values; CloneTo then carries over the base event
			// data.
			var clonedEvent = GetEvent(CasterEntity, AbilityOrderID, Ability, Target, ActivationGroupOwner, ToState);
			return CloneTo(clonedEvent);
		}
		
		/// <summary>
		/// Get an available event instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AbilityOrderTransitionEvent GetEvent(
			Entity<Sim> casterEntity,
			ID<IAbilityOrderID> abilityOrderID,
			AbilityAttributes ability,
			Target<Sim> target,
			Entity<Sim> activationGroupOwner,
			AbilityOrderStatus toState)
		{
			// The instance comes from the event pool and goes back to it once released.
			var evt = GetEvent();
			evt.CasterEntity = casterEntity;
			evt.AbilityOrderID = abilityOrderID;
			evt.Ability = ability;
			evt.Target = target;
			evt.ActivationGroupOwner = activationGroupOwner;
			evt.ToState = toState;
			return evt;
		}

		/// <summary>
		/// Release this event instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
			// The instance goes back to the pool once released, so holders must not keep a
			// reference to it after release; it keeps no caster, ability or target there.
			CasterEntity = default;
			AbilityOrderID = default;
			Ability = null;
			Target = default;
			ActivationGroupOwner = default;
			ToState = default;
		}
	} // class AbilityOrderTransitionEvent
} // namespace Carbon.Simulation
