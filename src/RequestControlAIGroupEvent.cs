using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;


namespace Carbon.Simulation
{
	/// <summary>
	/// Event sent when given an order to an AI group.
	/// </summary>
	[SynchronousEventUsage, FullyAppliedProcess]
	public sealed class RequestControlAIGroupEvent : SynchronousEvent<RequestControlAIGroupEvent>
	{
		#region Properties
		/// <summary>
		/// The AI group entity.
		/// </summary>
		public Entity<Sim> AIGroupEntity { get; private set; }

		/// <summary>
		/// The destination target.
		/// </summary>
		public Target<Sim> Destination { get; private set; }

		/// <summary>
		/// The target to go to.
		/// </summary>
		public Target<Sim> Target { get; private set; }

		/// <summary>
		/// The follow target.
		/// </summary>
		public Target<Sim> FollowTarget { get; private set; }

		/// <summary>
		/// What type of request is this
		/// </summary>
		public AIGroupType Type { get; private set; }

		#endregion Properties


		#region Construction/Destruction
		/// <summary>
		/// Parameterless constructor required for pooling; not intended for use from code.
		/// </summary>
		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public RequestControlAIGroupEvent()
		{
		}
		#endregion Construction/Destruction

		#region Public methods
		/// <summary>
		/// Gets an event instance from the pool.
		/// </summary>
		public static RequestControlAIGroupEvent GetEvent(Entity<Sim> aiGroupEntity, Target<Sim> destination, Target<Sim> target, Target<Sim> followTarget, AIGroupType type)
		{
			// Reserve may hand back a recycled instance, so all five fields are written every
			// time.
			var newEvent = Reserve();
			newEvent.AIGroupEntity = aiGroupEntity;
			newEvent.Destination = destination;
			newEvent.Target = target;
			newEvent.FollowTarget = followTarget;
			newEvent.Type = type;

			return newEvent;
		}
		#endregion Public methods

		#region Overloaded SynchronousEvent<RequestControlAIGroupEvent> Methods
		/// <summary>
		/// Called when event has been released and is about to return to the pool
		/// </summary>
		protected override void OnEventReleased()
		{
			// Release resets every field to None or Attack, so a stale entity or target is never
			// read from a pooled instance.
			AIGroupEntity = Entity<Sim>.None;
			Destination = Target<Sim>.None;
			Target = Target<Sim>.None;
			FollowTarget = Target<Sim>.None;
			// Attack is the reset value for the request type, matching the other AI group events.
			Type = AIGroupType.Attack;
		}
		#endregion Overloaded SynchronousEvent<RequestControlAIGroupEvent> Methods
	} // RequestControlAIGroupEvent
} // Carbon.Simulation
