using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	/// <summary>
	/// Sent outside the simulation when a payload entity is destroyed.
	/// </summary>
	public class PayloadDestroyedEvent : ExternalEvent<PayloadDestroyedEvent>
	{
		public Entity<Sim> Payload { [MethodImpl(MethodImplOptions.NoInlining)] get { throw null; } [MethodImpl(MethodImplOptions.NoInlining)] private set { throw null; } }

        private Entity<Sim> mPayload;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static PayloadDestroyedEvent()
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PayloadDestroyedEvent Clone()
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PayloadDestroyedEvent GetEvent(Entity<Sim> payload)
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            throw null;
        }
	}
	
	/// <summary>
	/// Sent outside the simulation when a payload reaches the end of its route.
	/// </summary>
	public class PayloadDestinationReachedEvent : ExternalEvent<PayloadDestinationReachedEvent>
	{
		public Entity<Sim> Payload { [MethodImpl(MethodImplOptions.NoInlining)] get { throw null; } [MethodImpl(MethodImplOptions.NoInlining)] private set { throw null; } }

        private Entity<Sim> mPayload;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static PayloadDestinationReachedEvent()
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PayloadDestinationReachedEvent Clone()
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PayloadDestinationReachedEvent GetEvent(Entity<Sim> payload)
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            throw null;
        }
	}
}
