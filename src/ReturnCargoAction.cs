using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Broadcasts an event that will be responded to by an EventAbilityLogicTask
	/// that triggers the harvester to return to its drop off and resume harvesting.
	/// The principal here is the harvester, the accessory is the drop off, must be
	/// an entity that has a DropOffComponent on it.
	/// This action stays executing while the harvester is in the ReturningHarvest
	/// state; once it leaves that state, it completes successfully
	/// and returns control to the Action Engine.
	/// </summary>
	public sealed class ReturnCargoAction : EntityAccessoryActionBase<ReturnCargoAction.State, ReturnCargoActionProvider>
	{
		/// <summary>
		/// State is set up on the first execute only, so the drop-off check and the return request
		/// happen once per run, not every tick.
		/// </summary>
		public sealed class State : ActionStateContainer
		{
			public Entity<Sim> Harvester;
			public IEventBroadcaster EventBroadcaster;

			/// <summary>
			/// Harvester is reset to None in OnNewState, so None means the request has not been
			/// posted yet.
			/// </summary>
			public bool IsInitialized => Harvester != Entity<Sim>.None;
		
			public override int GetChecksum()
			{
				// The checksum covers only whether the request was sent, not which harvester or
				// broadcaster.
				return IsInitialized.GetHashCode();
			}
		}
		
		protected sealed override void OnNewState( State state )
		{
			state.Harvester = Entity<Sim>.None;
		}
		
		protected sealed override void OnReleaseStateContainer( State state )
		{
			// If the action is released while the harvester is still returning, the cycle is
			// stopped so the harvester does not go back to harvesting on its own.
			TryStopHarvestCycle(state);
			state.EventBroadcaster = null;
		}

		public ReturnCargoAction( ReturnCargoActionProvider actionProvider ) : base( actionProvider, true )
		{
		}

		protected override ActionResult OnExecute( State state, Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread )
		{
			HarvesterSimComponent harvester = principal.GetComponent<Sim, HarvesterSimComponent>( HarvesterSimComponent.ComponentID );
			if ( harvester == null )
			{
				return ActionResult.Failure;
			}

			// On later ticks the accessory is not checked again; only the harvester state decides
			// the result.
			if ( !state.IsInitialized )
			{
				if ( !accessory.HasComponent<Sim, DropOffComponent>( DropOffComponent.ComponentID ) )
				{
					return ActionResult.Failure;
				}

				state.Harvester = principal;
				state.EventBroadcaster = dependencies.EntityProcess;
				dependencies.EntityProcess.Post( ReturnCargoRequestEvent.GetEvent( principal, accessory ) );
			}

			// Keep executing while the harvester is returning its cargo
			if ( harvester.CurrentState.GetType() == ReflectionTypeHelpers.GetType<ReturningHarvestState>.kType ) 
			{
				return ActionResult.Executing;
			}

			return ActionResult.Success;
		}
		
		protected override void OnThreadTerminated( State state )
		{
			TryStopHarvestCycle(state);
		}

		/// <summary>
		/// This does nothing unless a request was posted, the harvester is alive and it is still in
		/// ReturningHarvestState, so a second call after a finished return posts nothing.
		/// </summary>
		private void TryStopHarvestCycle( State state )
		{
			if ( state.IsInitialized && 
			     !state.Harvester.IsEntityDead() &&
			     state.Harvester.GetComponent<Sim, HarvesterSimComponent>( HarvesterSimComponent.ComponentID ).CurrentState.GetType() ==
			     ReflectionTypeHelpers.GetType<ReturningHarvestState>.kType )
			{
				// Stop the harvest cycle so the harvester does not resume harvesting.
				state.EventBroadcaster.Post( StopHarvestCycleEvent.GetEvent( state.Harvester ) );
			}
		}
	}
}
