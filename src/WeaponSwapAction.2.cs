/*
 * Swaps which of two sibling weapon entities under a weapon holder is active, moving the new
 * weapon to the old one's transform and optionally handing over one target. Execute finds both
 * weapons by blueprint among the holder's children and refuses missing ones. It skips a swap that
 * is already in place and records both weapons in the action state. Undo swaps back only if the
 * weapons are still as Execute left them.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Toggle between predefined Entity Blueprints which share the same position/parent.
	/// </summary>
	public sealed partial class WeaponSwapAction : PrincipalActionBase<WeaponSwapAction.State, WeaponSwapActionProvider>, IUndoAction
	{
		public partial class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum()
			{
				return 0;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public State() { }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, provider.weaponEBPtoEnable, provider.weaponEBPtoDisable, provider.targetTransferPolicy, state, context.SimContext.Service<IEventBroadcaster>());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ActionResult Execute(Entity<Sim> weaponHolder, EntityBlueprint weaponEBPToEnable, EntityBlueprint weaponEBPToDisable, WeaponSwapTargetTransferPolicy targetTransferPolicy, State state, IEventBroadcaster eventBroadcaster)
		{
			SafeDebug.Assert(weaponEBPToEnable != null && weaponEBPToDisable != null);

			// There can only be one weapon with the same blueprint per weapon holder.
			var weaponEntityToEnable = weaponHolder.GetFirstMatchingChildOrNull(weaponEBPToEnable);
			var weaponEntityToDisable = weaponHolder.GetFirstMatchingChildOrNull(weaponEBPToDisable);

			// A missing or disposed weapon on either side fails the action without changing
			// anything.
			if (weaponEntityToDisable.IsNullOrDisposed() || weaponEntityToEnable.IsNullOrDisposed())
				return ActionResult.Fail;

			var isDisabledWeaponAlreadyEnabled = weaponEntityToDisable.IsActiveInHierarchy();
			var isEnabledWeaponAlreadyEnabled = weaponEntityToEnable.IsActiveInHierarchy();
			// If the weapon to disable is already inactive and the one to enable is already
			// active, the swap is already in place and the action is Skipped. Every other
			// combination proceeds.
			if (isDisabledWeaponAlreadyEnabled is false && isEnabledWeaponAlreadyEnabled)
				return ActionResult.Skipped;

			SwapWeapons(weaponEntityToEnable, weaponEntityToDisable, targetTransferPolicy, eventBroadcaster);

			state.weaponHolder = weaponHolder;
			state.disabledWeapon = weaponEntityToDisable;
			state.enabledWeapon = weaponEntityToEnable;

			return ActionResult.Success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUndoAction.Undo(ActionStateContainer state)
		{
			var state_ = (State)state;

			var weaponEntityToEnable = state_.enabledWeapon;
			var weaponEntityToDisable = state_.disabledWeapon;

			// Undo gives up if either weapon is gone, if the enabled weapon has since been
			// deactivated, or if the disabled one has since been reactivated.
			if (weaponEntityToDisable.IsNullOrDisposed() || weaponEntityToEnable.IsNullOrDisposed())
				return;

			if (weaponEntityToEnable.IsActiveInHierarchy() is false)
				return;

			if (weaponEntityToDisable.IsActiveInHierarchy())
				return;

			var eventBroadcaster = state.simContext.Service<IEventBroadcaster>();
			const WeaponSwapTargetTransferPolicy targetTransferPolicy = WeaponSwapTargetTransferPolicy.TransferOriginalTargetsIfValid;
			// The arguments are reversed so that the weapon Execute disabled becomes active again.
			// Undo always uses TransferOriginalTargetsIfValid, whatever policy Execute used.
			SwapWeapons(weaponEntityToDisable, weaponEntityToEnable, targetTransferPolicy, eventBroadcaster);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SwapWeapons(Entity<Sim> weaponEntityToEnable, Entity<Sim> weaponEntityToDisable, WeaponSwapTargetTransferPolicy targetTransferPolicy, IEventBroadcaster eventBroadcaster)
		{
			// Both checks are Conditional on DEBUG, so in other builds the calls and their
			// arguments are dropped entirely.
			AssertWeaponValidityIsSame(weaponEntityToDisable, weaponEntityToEnable);
			AssertWeaponHolderIsSame(weaponEntityToEnable, weaponEntityToDisable.Parent());

			// The enabled weapon takes over the disabled weapon's present transform, so it appears
			// where the old one was.
			weaponEntityToEnable.Transform.Present = weaponEntityToDisable.Transform.Present;

			if (targetTransferPolicy is WeaponSwapTargetTransferPolicy.TransferOriginalTargetsIfValid or WeaponSwapTargetTransferPolicy.TransferCurrentTargets)
			{
				// Only the first target of the disabled weapon that is valid for the enabled
				// weapon's allegiance is transferred, and the loop stops after one FireCommand.
				// Other policies transfer no target.
				for (var i = 0; i < weaponEntityToDisable.TargetCount(); i++)
				{
					var target = weaponEntityToDisable.GetTarget(i);
					if (target.IsValidForAllegiance(weaponEntityToEnable) is false)
						continue;

					TargetingStateToken state;
					if (targetTransferPolicy is WeaponSwapTargetTransferPolicy.TransferOriginalTargetsIfValid)
					{
						// This policy also carries over the disabled weapon's original primary
						// targeting state token.
						state = weaponEntityToDisable.TargetDesignator().PrimaryOriginal.State.Token;
					}
					else // Only the current target is carried over, not the targeting state of the disabled weapon.
					{
						state = TargetingStateToken.None<Sim>.Instance;
					}

					weaponEntityToEnable.TargetDesignator().FireCommand(target, state);

					break;
				}
			}

			// Activation changes come last, after the transform and targets have been read from
			// the weapon being disabled.
			weaponEntityToEnable.SetActiveInHierarchy(true);
			weaponEntityToDisable.SetActiveInHierarchy(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("DEBUG")]
		private static void AssertWeaponValidityIsSame(Entity<Sim> disabledWeapon, Entity<Sim> enabledWeapon)
		{
			var weaponValidity = WeaponValidity.FromComponents(disabledWeapon.Components);
			// Validates the enabled weapon against the disabled weapon's production lane and tag
			// mask. None of the armor classification, production lane or production tag mismatch
			// flags may be set.
			var validateWeapon = enabledWeapon.ValidationWeaponDesc(weaponValidity.ProductionLane, weaponValidity.ProductionTagMask).value;

			var mask =
				Parameters.Mask<WeaponValidationResult>.ArmorClassificationMismatch |
				Parameters.Mask<WeaponValidationResult>.ProductionLaneIncompatible |
				Parameters.Mask<WeaponValidationResult>.ProductionTagMismatch;

			SafeDebug.Assert(validateWeapon.field.Overlaps(mask) is false, message: $"'{enabledWeapon}' is not compatible with '{disabledWeapon}'.");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("DEBUG")]
		private static void AssertWeaponHolderIsSame(Entity<Sim> weaponEntity, Entity<Sim> weaponHolder)
		{
			SafeDebug.Assert(weaponEntity.Components.Placeable is not null);
			// SwapWeapons passes the disabled weapon's parent, so this checks that both weapons
			// sit under the same holder.
			var parentEntity = weaponEntity.Placeable().parent.SelectEntity();
			SafeDebug.Assert(weaponHolder == parentEntity);
		}
	}
}
