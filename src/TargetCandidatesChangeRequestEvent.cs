namespace Carbon.Simulation
{
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Core.ObjectPooling;
	using Carbon.Core.Profiling;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Created when a change in the requested target candidates have occoured. This event will be handled by various systems such as WeaponTargeting to rebuild target candidates and reaquire a target.
	/// </summary>
	public sealed class TargetCandidatesChangeRequestEvent : SynchronousEvent<TargetCandidatesChangeRequestEvent>
	{
		private Entity<Sim> mTargetingEntity;
		private TargetCandidates mRequestedTargetCandidates;

		public Entity<Sim> TargetingEntity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mTargetingEntity;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mTargetingEntity = value;
			}
		}

		public TargetCandidates RequestedTargetCandidates
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mRequestedTargetCandidates;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mRequestedTargetCandidates = value;
			}
		}

		/// <summary>
		/// GetEvent will return a TargetCandidatesChangeRequestEvent
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TargetCandidatesChangeRequestEvent GetEvent(Entity<Sim> targetingEntity, TargetCandidates requestedTargetCandidates)
		{
			CarbonProfiler.BeginSample("TargetCandidatesChangeRequestEvent.GetEvent");

			// The pooled event is reused, so both fields are set on every fetch.
			var newEvent = GetObjectFromPoolOrCreateNew();

			newEvent.TargetingEntity = targetingEntity;
			newEvent.RequestedTargetCandidates = requestedTargetCandidates;

			CarbonProfiler.EndSample();

			return newEvent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
			CarbonProfiler.BeginSample("TargetCandidatesChangeRequestEvent.OnEventReleased");

			// Only the entity is cleared; RequestedTargetCandidates is overwritten on the next
			// GetEvent.
			TargetingEntity = null;

			CarbonProfiler.EndSample();
		}
	}
}
