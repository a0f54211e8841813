namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Simulation.Data;

	/// <summary>
	/// Starts harvesting once and returns Executing while the harvester is in the harvesting state;
	/// the harvest cycle is stopped if the thread ends early.
	/// </summary>
	public sealed class HarvestAction : EntityAccessoryActionBase<HarvestAction.State, HarvestActionProvider>
	{
		public sealed class State : ActionStateContainer
		{
			public Entity<Sim> Harvester;
			public IEventBroadcaster EventBroadcaster;

			/// <summary>
			/// Harvester doubles as the started flag: None means the start request has not been
			/// posted.
			/// </summary>
			public bool IsInitialized => Harvester != Entity<Sim>.None;

			public override int GetChecksum() => IsInitialized.GetHashCode();
		}

		protected sealed override void OnNewState(State state)
		{
			state.Harvester = Entity<Sim>.None;
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			// Released containers also stop a cycle still running.
			TryStopHarvestCycle(state);
			state.EventBroadcaster = null;
		}

		/// <summary>
		/// Invalid targets are let through, so the resource node check below is the one that
		/// catches them.
		/// </summary>
		public HarvestAction(HarvestActionProvider actionProvider) : base(actionProvider, true) { }

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var harvester = EntityExtensions.GetComponent<Sim, HarvesterSimComponent>(principal, HarvesterSimComponent.ComponentID);
			if (harvester is null)
			{
				return ActionResult.Failure;
			}

			// The start event and the resource node check happen only on the first execution;
			// later ticks only poll the state.
			if (!state.IsInitialized)
			{
				if(!EntityExtensions.HasComponent<Sim, ResourceNodeComponent<Sim>>(accessory, ResourceNodeComponent<Sim>.ComponentID))
				{
					return ActionResult.Failure;
				}
				state.Harvester = principal;
				state.EventBroadcaster = dependencies.EntityProcess;
				dependencies.EntityProcess.Post(StartHarvestingRequestEvent.GetEvent(principal, accessory));
				return ActionResult.Executing;
			}

			// Right after the start request, the state may not have changed yet, so the first call
			// returns Executing above and only later calls poll the state.
			if (harvester.CurrentState.GetType() == Core.ReflectionTypeHelpers.GetType<HarvestingHarvestState>.kType)
			{
				return ActionResult.Executing;
			}

			return ActionResult.Success;
		}

		protected override void OnThreadTerminated(State state)
		{
			TryStopHarvestCycle(state);
		}

		// A thread terminating might be because the principal is dead, so before we verify if it's dead in the harvestor, it might get exceptions
		private void TryStopHarvestCycle(State state)
		{
			// When the thread terminates for reasons other than the action returning a non Executing state we need to stop harvesting
			if(state.IsInitialized && !EntityLifetimeHelper.IsEntityDead(state.Harvester))
			{
				var harvester = EntityExtensions.GetComponent<Sim, HarvesterSimComponent>(state.Harvester, HarvesterSimComponent.ComponentID);
				// Only a harvester still in the harvesting state gets a stop event, so a finished
				// cycle is left alone.
				if (harvester.CurrentState.GetType() == Core.ReflectionTypeHelpers.GetType<HarvestingHarvestState>.kType)
				{
					state.EventBroadcaster.Post(StopHarvestCycleEvent.GetEvent(state.Harvester));
				}
			}
		}
	}
}
