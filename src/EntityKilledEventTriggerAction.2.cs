using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Executes a predefined action on the entities near the principal when the principal gets killed.
	/// </summary>
	public sealed partial class EntityKilledEventTriggerAction : PrincipalActionBase<EntityKilledEventTriggerAction.State, EntityKilledEventTriggerActionProvider>, IUndoAction
	{
		public partial class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public State()
			{
				Principal = default;
				// The listener delegate is created once per state, so RemoveListener removes the
				// same instance that AddListener registered.
				Listener = OnEntitiesKilled;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum()
			{
				return 0;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void OnEntitiesKilled(EntitiesKilledEvent ev)
			{
				var principal = Principal;

				// Bail early if the principal was not among the entities
				// that were killed by the latest kill event.
				var principalKilled = false;
				foreach (var killed in ev.Entities)
				{
					if (killed == principal)
					{
						principalKilled = true;
						break;
					}
				}
				if (!principalKilled)
					return;

				// The principal will almost always have
				// moved to a different coordinate after
				// it got killed, so let's approximate how
				// far it could have moved and use that to
				// get a set of entities near the original
				// coordinate.
				var principalSearchRadiusMargin = principal.maxSpeed;
				// One tick's worth of maximum speed is added as a margin. For example, radius 2
				// and max speed 3 give a search radius of 5.
				var principalSearchRadius = principal.sphere.radius + principalSearchRadiusMargin;

				// Perform search.
				using var scopeSearchResults = simContext.CheckOut<EntitySearchResultCollection<Sim>>(out var searchResults);

				simContext
					.PartitionedKDTree<Sim>()
					.SearchNearest(
						center: principal.Components.Position.Fixed,
						height: 0,
						radius: principalSearchRadius,
						filter: new() { skipValidation = true },
						results: searchResults
					);

				// Keep the query only if it returned results,
				// discard otherwise.
				if (searchResults.Items.Length is 0)
					return;

				// Successful query. Remove listener and trigger search result action.
				var triggerProvider = Provider;
				RemoveListener(this);
				triggerProvider.TriggerSearchResult(searchResults, simContext);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// The principal and provider are held in the state until a kill, undo or thread
			// termination removes the listener.
			state.Principal = principal;
			state.Provider = provider;

			context.SimContext.Service<EntityDianosticManager>()
				.EntitiesKilled.AddListener(state.Listener);

			return ActionResult.Success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnThreadTerminated(State state)
		{
			// Removing the listener upon thread termination
			// is a good way to catch cases where an entity
			// may have self-destructed without receiving any
			// damage. Ideally, we need to make sure that the
			// entity self-destructed on the exact same
			// coordinate as the task, but there's no obvious
			// way to do this.
			RemoveListener(state);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUndoAction.Undo(ActionStateContainer state)
		{
			RemoveListener((EntityKilledEventTriggerAction.State)state);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RemoveListener(State state)
		{
			// Clearing the principal stops any later event from matching, even before the listener
			// is removed.
			state.Principal = default;
			state.Provider = null;

			state.simContext.Service<EntityDianosticManager>()
				.EntitiesKilled.RemoveListener(state.Listener);
		}
	}
}
