/*
 * Drives a construction action in two phases, chosen by State.IsInitialized. The first execution
 * subscribes a callback for ProgressionEventPayload events if that event type is registered, marks
 * the state initialized and returns ExecutionPendingBegin. Later executions try to enqueue
 * construction of the provider's blueprint, returning ExecutionPending on success and
 * FailureEncountered otherwise. Releasing the state clears the flag, and thread termination runs
 * the cancel step only for initialized states.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Payloads;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class ConstructAction : AccessoryActionBase<ConstructAction.State, ConstructActionProvider>
	{
		public sealed class State : ActionStateContainer
		{
			/// <summary>
			/// Set to true by the first Execute call and reset when the container is released, so a
			/// reused State goes through the subscription phase again.
			/// </summary>
			public bool IsInitialized
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get;
				[MethodImpl(MethodImplOptions.NoInlining)]
				internal set;
			} = false;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum() => base.GetChecksum();

			[MethodImpl(MethodImplOptions.NoInlining)]
			public State()
			{
				ResultCallback = OnGoalCompleted;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state) { state.IsInitialized = false; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => Execute(state, principal, accessory, Provider.ConstructionBlueprint.Calculate(), entityProcess);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ActionResult Execute(State state, Entity<Sim> constructorEntity, Target<Sim> constructionLocation,
			   EntityBlueprint blueprintToConstruct, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			// On the first call only the subscription happens, and the method returns without
			// trying to enqueue.
			if(!state.IsInitialized)
			{
				var eventRegisterToSubscribe = state.ReferenceContext.EventReferenceContext.EventSchemaRegister;
				// If the event type is not registered, no callback is subscribed but the state is
				// still marked initialized, so the subscription is not retried.
				if(eventRegisterToSubscribe.TryGetEventTypeReference<ProgressionEventPayload>(out var progressionEventType))
				{
					// The static lambda receives the state as an argument instead of capturing it,
					// and its body is empty, so progression events leave the state unchanged.
					var updateProgressionCallback = state.ReferenceContext.CreateGenericMemberFunction<ProgressionEventPayload>(static (state, arg) =>
					{
					}, state);
					eventRegisterToSubscribe.SubscribeCallback(progressionEventType, state.ReferenceContext.EventReferenceContext.Handle, updateProgressionCallback);
				}
				state.IsInitialized = true;
				return ActionResult.ExecutionPendingBegin;
			}

			if(TryEnqueueConstruction(state, constructorEntity, constructionLocation, blueprintToConstruct, entityProcess))
			{
				return ActionResult.ExecutionPending;
			}
			return ActionResult.FailureEncountered;
		}

		/// <summary>
		/// Returns false for every input, so the second and later Execute calls report
		/// FailureEncountered.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryEnqueueConstruction(State state, Entity<Sim> constructor, Target<Sim> constructionTarget,
			   EntityBlueprint blueprintToConstruct, EntityProcess<Sim, SimCreationPayload> entityProcess) => false;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnThreadTerminated(State state)
		{
			// Only initialized states went through the subscription phase, so states that never
			// executed skip the cancel step.
			if(state.IsInitialized)
			{
				TryCancelConstructionAction(state);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryCancelConstructionAction(State state) { }
	}
}
