/*
 * Shows or hides the principal's range indicator. The size comes from the principal by default, or
 * from the provider's event or cutscene value provider. The principal is recorded so that undo can
 * reset the indicator.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	/// <summary>
	/// Toggles the range indicator of the principal entity. The size defaults to the principal's size and can be
	/// taken from an event based or cutscene based value provider of the ToggleRangeIndicatorActionProvider.
	/// </summary>
	public sealed class ToggleRangeIndicatorAction : PrincipalActionBase<ToggleRangeIndicatorAction.State, ToggleRangeIndicatorActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum() => 0;
			[MethodImpl(MethodImplOptions.NoInlining)]
			public State() { }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state)
		{
			
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			Real size = principal.State.Size.Real;
			var events = provider.ValueProvider;

			// Without a value provider, the principal's own size is used.
			if (events is not null)
			{
				// The EVENT branch also requires the provider to implement IEventProvider<Real>.
				// An EVENT provider without it falls through to the failing branch.
				if (events.Current.Type == ValueProviderBase<Real>.ProviderType.EVENT && events.Current is IEventProvider<Real> realEvents)
				{
					realEvents.SetState(context);
					realEvents.Execute(this, ref context, dependencies, thread);
					size = realEvents.Value;
				}
				else if (events.Current.Type == ValueProviderBase<Real>.ProviderType.CUTSCENE)
				{
					events.Execute(this, ref context, dependencies, thread);
					size = events.Value;
				}
				else
				{
					// Any other provider type fails before the indicator is touched and before the
					// principal is recorded, so undo has nothing to reset.
					SafeDebug.AssertMessage(false, "Range indicator action can only support event based and cutscene based value targeting.");
					return ActionResult.Fail;
				}
			}

			principal.ToggleRangeIndicator(principal.RootEntity(), size);

			state.principal = principal;

			return ActionResult.Success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUndoAction.Undo(ActionStateContainer state)
		{
			// Undo resets the indicator whichever way Execute toggled it.
			state.principal.ResetRangeIndicator();
		}
	}
}
