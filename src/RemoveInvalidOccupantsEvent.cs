/*
 * Pooled external event naming a host entity. GetEvent reserves and fills an instance, Clone
 * copies the host into another pooled instance, and release resets the host to None.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Simulation.Data;

    public sealed class RemoveInvalidOccupantsEvent : ExternalEvent<RemoveInvalidOccupantsEvent>
    {
        public Entity<Sim> Host { get; private set; }
        
        // Prime the event's pool atomically with the class when it is loaded into the AppDomain.
        static RemoveInvalidOccupantsEvent()
        {
            InitializePool(2);
        }
        
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public RemoveInvalidOccupantsEvent() { }
        
        public override RemoveInvalidOccupantsEvent Clone()
        {
            return GetEvent(Host);
        }

        public static RemoveInvalidOccupantsEvent GetEvent(Entity<Sim> host)
        {
            var instance = Reserve();
            instance.Host = host;
            return instance;
        }
        protected override void OnEventReleased()
        {
            // Clearing the host keeps a reused instance from naming the previous host.
            Host = Entity<Sim>.None;
        }
    }
}
