/*
 * Turns an entity's ability to attack on or off according to the provider's isSilenced setting. It
 * records the principal so that undo can apply the opposite change.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Enables and disables attacking/weapons on the target entity.
	/// </summary>
	public class SilenceEntityAction : PrincipalActionBase<SilenceEntityAction.State, SilenceEntityActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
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
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// Requesting the state the entity is already in fails and records nothing.
			if (principal.IsSilenced == provider.isSilenced)
				return ActionResult.Fail;

			if (provider.isSilenced)
				SilenceEntity(principal);
			else
				UnsilenceEntity(principal);

			state.principal = principal;

			return ActionResult.Success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUndoAction.Undo(ActionStateContainer state)
		{
			// Undo reverses the change only while the entity is still in the state this action
			// set. If something has changed it since, undo leaves it alone.
			if (state.principal.IsSilenced != provider.isSilenced)
				return;

			if (provider.isSilenced)
				UnsilenceEntity(state.principal);
			else
				SilenceEntity(state.principal);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SilenceEntity(Entity<Sim> entity)
		{
			// Silencing clears the Attacker and Weapon components as well as setting the flag.
			entity.IsSilenced = true;
			entity.Components.Attacker = null;
			entity.Components.Weapon = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void UnsilenceEntity(Entity<Sim> entity)
		{
			// Unsilencing resets both components to their default value.
			entity.IsSilenced = false;
			entity.Components.Attacker = default;
			entity.Components.Weapon = default;
		}
	}
}
