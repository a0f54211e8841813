/*
 * Enables one of the principal's weapons and disables another, both found by blueprint, by posting
 * toggle requests, and can carry the disabled weapon's target over to the enabled one. The state
 * records the holder, both weapon entities, the transfer policy and the broadcaster, so undo can
 * post the reverse swap under the same policy. A swap happens only when the holder has a weapon
 * entity array and both blueprints resolve to weapons.
 */
using System.Diagnostics;
using Carbon.Assets;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;
using Phases = Carbon.Core.Pipeline.FixedUpdateGroup.SimulationPhases;
using Systems = Carbon.Core.Pipeline.FixedUpdateGroup.SimulationSystems;

namespace Carbon.Simulation
{
	public sealed class WeaponSwapAction : PrincipalActionBase<WeaponSwapAction.State, WeaponSwapActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			public Entity<Sim> WeaponHolder;
			public Entity<Sim> EnabledWeapon;
			public Entity<Sim> DisabledWeapon;
			public WeaponSwapTargetTransferPolicy TargetTransferPolicy;
			public IEventBroadcaster EventBroadcaster;

			public override int GetChecksum()
			{
				// The broadcaster is left out of the checksum; only the three entities and the
				// policy value feed it.
				return Checksum.Combine(
					WeaponHolder.GetHashCode(),
					EnabledWeapon.GetHashCode(),
					DisabledWeapon.GetHashCode(),
					(int) TargetTransferPolicy);
			}
		}

		#region Action overrides

		protected sealed override void OnNewState(State state)
		{
			state.WeaponHolder = Entity<Sim>.None;
			state.EnabledWeapon = Entity<Sim>.None;
			state.DisabledWeapon = Entity<Sim>.None;
			state.TargetTransferPolicy = WeaponSwapTargetTransferPolicy.None;
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			// Only the broadcaster reference is cleared here; the entity fields and policy are
			// reset in OnNewState instead.
			state.EventBroadcaster = null;
		}

		#endregion

		public WeaponSwapAction(WeaponSwapActionProvider actionProvider) : base(actionProvider)
		{
		}

		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context,
			ActionDependencies dependencies, ActionThread thread)
		{

			return Execute(principal, mActionProvider.WeaponToEnable, mActionProvider.WeaponToDisable,
				mActionProvider.TargetTransferPolicy, state, dependencies.EntityProcess);
		}

		private static ActionResult Execute(Entity<Sim> weaponHolder, EntityBlueprint weaponEBPToEnable,
			EntityBlueprint weaponEBPToDisable, WeaponSwapTargetTransferPolicy targetTransferPolicy, State state,
			IEventBroadcaster eventBroadcaster)
		{
			// The broadcaster and holder are stored before any check, so they are set even when
			// the action fails.
			state.EventBroadcaster = eventBroadcaster;
			state.WeaponHolder = weaponHolder;
			var weaponEntityArray = weaponHolder.GetComponent(WeaponEntityArray<Sim>.ComponentID);
			if (weaponEntityArray == null)
			{
				return ActionResult.Failure;
			}

			var weaponEntityToEnable = WeaponHelper.GetWeaponMatchingBlueprint(weaponHolder, weaponEBPToEnable);
			var weaponEntityToDisable = WeaponHelper.GetWeaponMatchingBlueprint(weaponHolder, weaponEBPToDisable);

			// If either blueprint finds no weapon, the enabled and disabled fields keep their None
			// values from OnNewState and the action fails without posting anything.
			if (weaponEntityToEnable != Entity<Sim>.None && weaponEntityToDisable != Entity<Sim>.None)
			{
				state.EnabledWeapon = weaponEntityToEnable;
				state.DisabledWeapon = weaponEntityToDisable;
				state.TargetTransferPolicy = targetTransferPolicy;
				SwapWeapons(weaponEntityToEnable, weaponEntityToDisable, targetTransferPolicy, eventBroadcaster);

				return ActionResult.Success;
			}

			return ActionResult.Failure;
		}

		#region IUndoAction Implementation
		void IUndoAction.Undo(ActionStateContainer state)
		{
			var weaponSwapState = (State)state;

			// Undo reverses the roles. The weapon enabled by execution is disabled, and under
			// PreserveTarget its current target passes back to the weapon being re-enabled.
			if (weaponSwapState.DisabledWeapon.IsValid && weaponSwapState.EnabledWeapon.IsValid)
			{
				SwapWeapons(weaponSwapState.DisabledWeapon, weaponSwapState.EnabledWeapon, weaponSwapState.TargetTransferPolicy, weaponSwapState.EventBroadcaster);
			}
		}

		private static void SwapWeapons(Entity<Sim> weaponEntityToEnable, Entity<Sim> weaponEntityToDisable,
			WeaponSwapTargetTransferPolicy targetTransferPolicy, IEventBroadcaster eventBroadcaster)
		{
			// The old target is read before the toggle requests are posted, so the value carried
			// over does not depend on when those requests are processed.
			Target<Sim> oldTarget = weaponEntityToDisable.GetComponent(Weapon.ComponentID).Target;

			eventBroadcaster.Post(WeaponToggleRequestEvent.GetEvent(weaponEntityToEnable, true));
			eventBroadcaster.Post(WeaponToggleRequestEvent.GetEvent(weaponEntityToDisable, false));

			// Only PreserveTarget with a real target posts a candidate change; any other policy,
			// or a None target, leaves the enabled weapon's targeting alone.
			if (targetTransferPolicy == WeaponSwapTargetTransferPolicy.PreserveTarget)
			{
				if (oldTarget != Target<Sim>.None)
				{
					//Set the new weapon's target
					eventBroadcaster.Post(TargetCandidatesChangeRequestEvent.GetEvent(weaponEntityToEnable, new TargetCandidates(oldTarget, true, Target<Sim>.None)));
				}
			}
		}

		[Conditional("DEBUG")]
		private static void AssertWeaponValidityIsSame(Entity<Sim> disabledWeapon, Entity<Sim> enabledWeapon)
		{
		}

		[Conditional("DEBUG")]
		private static void AssertWeaponHolderIsSame(Entity<Sim> weaponEntity, Entity<Sim> weaponHolder)
		{
			var weaponComponent = weaponEntity.GetComponent(Weapon.ComponentID);
		}
		#endregion 
	}
}
