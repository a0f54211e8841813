using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Attributes;

namespace Carbon.Simulation
{
	/// <summary>
	/// Event sent when a debug info for an ambush AI group position.
	/// </summary>
	[ExternalEventUsage, FullyAppliedProcess]
	public sealed class AIGroupAmbushDebugInfoEvent : ExternalEvent<AIGroupAmbushDebugInfoEvent>
	{
		/// <summary>
		/// The AI group entity.
		/// </summary>
		public Entity<Sim> AIGroupEntity { get; private set; }

		/// <summary>
		/// Position
		/// </summary>
		public Vector2 Position { get; private set; }

		/// <summary>
		/// Whether or not this is the center position for our jitter points.
		/// </summary>
		public bool IsCentralPosition { get; private set; }

		#region Construction/Destruction

		/// <summary>
		/// Initializes the event pool.
		/// </summary>
		static AIGroupAmbushDebugInfoEvent()
		{
			// The pool holds 960 instances before it would need to grow; ambush debug info may
			// post one event per jitter point.
			InitializePool(960);
		}

		#endregion Construction/Destruction

		#region Overloaded AsynchronousEvent<AIGroupAmbushDebugInfoEvent> Methods

		/// <summary>
		/// Clone the data of this event.
		/// </summary>
		public override AIGroupAmbushDebugInfoEvent Clone()
		{
			// Clone reserves a fresh pooled instance rather than sharing this one, so the copy
			// outlives this event's release.
			return GetEvent(AIGroupEntity, Position, IsCentralPosition);
		}

		/// <summary>
		/// Called when the event is released and returned into the pool.
		/// </summary>
		protected override void OnEventReleased()
		{
			// IsCentralPosition is not reset here; GetEvent always overwrites it, so a reused
			// instance never exposes the old flag.
			AIGroupEntity = Entity<Sim>.None;
			Position = Vector2.Zero;
		}

		#endregion Overloaded AsynchronousEvent<AIGroupAmbushDebugInfoEvent> Methods

		#region Public methods
		/// <summary>
		/// Gets an event instance from the pool.
		/// </summary>
		public static AIGroupAmbushDebugInfoEvent GetEvent(Entity<Sim> aiGroupEntity, Vector2 position, bool isCentralPosition)
		{
			// Every field is assigned after Reserve because a pooled instance may carry values
			// from its last use.
			var newEvent = Reserve();
			newEvent.AIGroupEntity = aiGroupEntity;
			newEvent.Position = position;
			newEvent.IsCentralPosition = isCentralPosition;
			return newEvent;
		}
		#endregion Public methods
	} // AIGroupAmbushDebugInfoEvent
} // Carbon.Simulation
