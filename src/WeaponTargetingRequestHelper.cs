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
	/// A set of helper functions to create weapon targeting changes. Will add WeaponTargetingRequestComponent if it is not exist, update targeting request, then post an event to the targeting state machine processor.
	/// A request on an entity without a targeting state machine goes to the weapons it holds.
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
			TargetingStateBase requestedTargetingState = SingletonTargetingStateBase<TSingletonTargetingState>.Instance;

			// While the entity is gone, the request is neither stored nor posted.
			bool shouldPostChangeRequest = entity.IsAlive;

			if (shouldPostChangeRequest)
			{
				RequestTargetingState(entity, TargetingRequestType.Custom, requestedTargetingState, eventBroadcaster);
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

			//while the entity lives, we still need to trigger the event, as the
			//default state of each targeting state machine is its own
			bool shouldPostChangeRequest = entity.IsAlive;


			if (shouldPostChangeRequest)
			{
				RequestTargetingState(entity, targetingRequestType, null, eventBroadcaster);
			}

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool RequestTargetFromCollectionTargetingState(Entity<Sim> entity, Collection<Target<Sim>> targets, StickyTargetingPolicy stickyTargetingPolicy, IEventBroadcaster eventBroadcaster)
		{
			CarbonProfiler.BeginSample("WeaponTargetingRequestHelper.RequestTargetFromCollectionTargetingState");

			// Same gate as the other requests; each targeting state machine gets a state of its
			// own with these settings.
			var shouldTriggerEvent = entity.IsAlive;

			if (shouldTriggerEvent)
			{
				RequestTargetingState(entity, TargetingRequestType.Custom, null, eventBroadcaster, targets, stickyTargetingPolicy);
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
			if (entity.TryGetComponent(out WeaponTargetingRequestComponent previousRequestComponent))
			{
				entity.RemoveComponent<WeaponTargetingRequestComponent>();
				previousRequestComponent.Release();
			}

			var targetingRequestComponent = WeaponTargetingRequestComponent.Reserve(targetingRequestType, requestedCustomTargetingState);

			entity.AddComponent(targetingRequestComponent);

			CarbonProfiler.EndSample();
		}

		/// <summary>
		/// Stores the request on each entity it goes to (the entity's targeting state machine, or
		/// else each weapon it holds) and asks that entity's state machine for the state: the
		/// requested one, a state of its own that targets from the collection, or its default for
		/// the request type (idle, or moving when it has a moving state).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RequestTargetingState(Entity<Sim> entity, TargetingRequestType targetingRequestType, TargetingStateBase requestedCustomTargetingState, IEventBroadcaster eventBroadcaster,
			Collection<Target<Sim>> targets = null, StickyTargetingPolicy stickyTargetingPolicy = StickyTargetingPolicy.OnlyIfInRange)
		{
			if (!entity.TryGetComponent(out TargetingStateMachine targetingStateMachine))
			{
				if (entity.TryGetComponent(out WeaponEntityArray<Sim> weaponEntityArray))
				{
					foreach (var item in weaponEntityArray.AllWeapons)
					{
						if (item.WeaponEntity.HasComponent<TargetingStateMachine>())
						{
							RequestTargetingState(item.WeaponEntity, targetingRequestType, requestedCustomTargetingState, eventBroadcaster, targets, stickyTargetingPolicy);
						}
					}
				}
				return;
			}

			TargetingStateBase targetingState = requestedCustomTargetingState;
			if (targets != null)
			{
				var targetFromCollectionTargetingState = PooledTargetingStateBase<TargetFromCollectionTargetingState>.Reserve();
				targetFromCollectionTargetingState.Setup(targets, stickyTargetingPolicy);
				targetingState = targetFromCollectionTargetingState;
			}
			else if (targetingState == null)
			{
				targetingState = targetingRequestType == TargetingRequestType.Moving
					? TargetingStateMachineProcessor.GetMovingTargetingState(targetingStateMachine.Attributes) ?? TargetingStateMachineProcessor.GetIdleTargetingState(targetingStateMachine)
					: TargetingStateMachineProcessor.GetIdleTargetingState(targetingStateMachine);
			}

			UpdateWeaponTargetingRequestComponent(entity, targetingRequestType, targetingState);
			eventBroadcaster.Post(TargetingStateRequestEvent.GetEvent(entity, targetingState));
		}
	}
}
