/*
 * Pooled external event that carries the commander entity to eliminate. GetEvent reserves an
 * instance from a pool seeded with 8 and sets Commander, and Clone reserves a second one with the
 * same commander. Release resets Commander to None, so a reused event never carries a stale
 * entity.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public class ClosePresCommandEevent : ExternalEvent<ClosePresCommandEevent>
    {
        public Entity<Sim> Commander { get; set; }

        static ClosePresCommandEevent()
        {
            InitializePool(8);
        }

        public override ClosePresCommandEevent Clone()
        {
            return GetEvent( Commander );
        }

        protected override void OnEventReleased()
        {
            Commander = Entity<Sim>.None;
        }

        public static ClosePresCommandEevent GetEvent(Entity<Sim> commanderToEliminate)
        {
            ClosePresCommandEevent closedEvent = Reserve();
            closedEvent.Commander = commanderToEliminate;
            return closedEvent;
        }
    }
}
