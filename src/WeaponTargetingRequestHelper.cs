namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;
	using Carbon.Core;
	using Carbon.Core.Collections;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Core.Profiling;
	using Carbon.Simulation.Data;

	/// <summary>
	/// A set of helper functions to create weapon targeting changes. Will add WeaponTargetingRequestComponent if it is not exist, update targeting request, then post an event to WeaponTargetingSystem.
	/// </summary>
	public static class WeaponTargetingRequestHelper
	{
		/// <summary>
		/// Call to request singleton type targeting, using a custom weapon targeting state. Must be an unique type
		/// that the custom targeting state implements 
		/// </summary>
		/// <returns>Returns true if a request to change targeting state was sent to <see cref="WeaponTargetingSystem"/></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool RequestCustomTargetingState<TSingletonTargetingState>(Entity<Sim> entity, IEventBroadcaster eventBroadcaster) where TSingletonTargetingState : SingletonTargetingStateBase<TSingletonTargetingState>, new()
		{
			CarbonProfiler.BeginSample("WeaponTargetingRequestHelper.RequestSingletonTargetingState");

			// The request component is replaced even when no event is posted below.
			UpdateWeaponTargetingRequestComponent(entity, TargetingRequestType.RequestedTargetingState, StaticAllocations.WeaponTargetingStates.GetOrAdd<TSingletonTargetingState>());

			// While a missile or counter measure targets the entity, the request is stored but not
			// posted.
			bool shouldPostChangeRequest = !entity.ComponentManager.HasComponent<TargetedByMissileComponent>() 
				&& !entity.ComponentManager.HasComponent<TargetedByCounterMeasureComponent>();

			if (shouldPostChangeRequest)
			{
				eventBroadcaster.TriggerEvent(TargetCandidatesChangeRequestEvent.GetEvent(entity, TargetCandidates.Explicit));
			}

			CarbonProfiler.EndSample();

			return shouldPostChangeRequest;
		}

		/// <summary>
		/// Use to assign a targeting state based on the type of targeting behavior wanted. NOTE: There should always be a default targeting state unless this is called. 
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RequestDefaultTargetingState(Entity<Sim> entity, TargetingRequestType targetingRequestType, IEventBroadcaster eventBroadcaster)
		{
			CarbonProfiler.BeginSample("WeaponTargetingRequestHelper.RequestDefaultTargetingState");

			UpdateWeaponTargetingRequestComponent(entity, targetingRequestType, null);

			//if there is no missile or counter measure targeting the weapon,
			//we still need to trigger the event, as it is will not be overriden
			//by missiles targeting weapon (and vice versa)
			bool shouldPostChangeRequest = !entity.ComponentManager.HasComponent<TargetedByMissileComponent>() 
			                               && !entity.ComponentManager.HasComponent<TargetedByCounterMeasureComponent>();


			if (shouldPostChangeRequest)
			{
				eventBroadcaster.TriggerEvent(TargetCandidatesChangeRequestEvent.GetEvent(entity, targetingRequestType.ToTargetCandidates()));
			}

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool RequestTargetFromCollectionTargetingState(Entity<Sim> entity, Collection<Target<Sim>> targets, StickyTargetingPolicy stickyTargetingPolicy, IEventBroadcaster eventBroadcaster)
		{
			CarbonProfiler.BeginSample("WeaponTargetingRequestHelper.RequestTargetFromCollectionTargetingState");

			// The targeting state is shared, so these settings replace those of any earlier
			// request through this state.
			var targetingState = StaticAllocations.WeaponTargetingStates.GetOrAdd<TargetFromCollectionTargetingState>();
			
			targetingState.SetSticktyTargetingPolicy(stickyTargetingPolicy);
			targetingState.SetRequestedTargets(targets);

			UpdateWeaponTargetingRequestComponent(entity, TargetingRequestType.RequestedTargetingState, targetingState);

			// Same missile and counter-measure gate as the other requests; the request stays
			// stored either way.
			var shouldTriggerEvent = !entity.ComponentManager.HasComponent<TargetedByMissileComponent>() 
				&& !entity.ComponentManager.HasComponent<TargetedByCounterMeasureComponent>();

			if (shouldTriggerEvent)
			{
				eventBroadcaster.TriggerEvent(TargetCandidatesChangeRequestEvent.GetEvent(entity, TargetCandidates.Explicit));
			}

			CarbonProfiler.EndSample();

			return shouldTriggerEvent;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void UpdateWeaponTargetingRequestComponent(Entity<Sim> entity, TargetingRequestType targetingRequestType, TargetingStateBase requestedCustomTargetingState)
		{
			CarbonProfiler.BeginSample("WeaponTargetingRequestHelper.UpdateWeaponTargetingRequestComponent");

			// Remove before register so an entity never holds two request components; the newest
			// request always wins.
			entity.ComponentManager.RemoveComponentIfExist<WeaponTargetingRequestComponent>();

			var targetingRequestComponent = WeaponTargetingRequestComponent.Reserve(targetingRequestType, requestedCustomTargetingState);

			entity.ComponentManager.RegisterComponent(targetingRequestComponent);

			CarbonProfiler.EndSample();
		}
	}
}
