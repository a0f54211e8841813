/*
 * Carries the entity whose construction finished, as a pooled external event. GetEvent fills a
 * reserved instance, Clone builds a new one holding the same entity, and release clears the
 * reference.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class ConstructionFinishedEvent : ExternalEvent<ConstructionFinishedEvent>
    {
        public Entity<Sim>  ConstructedEntity { get { return mConstructedEntity; } private set { mConstructedEntity = value; } }

        private Entity<Sim> mConstructedEntity;

        public static ConstructionFinishedEvent GetEvent( Entity<Sim> constructedEntity )
        {
            ConstructionFinishedEvent evnt = Reserve();

            evnt.mConstructedEntity =  constructedEntity;
            
            return evnt;
        }


        public override ConstructionFinishedEvent Clone()
        {
            // Clone goes through GetEvent, so the copy is a separately reserved instance rather
            // than this one.
            return GetEvent( mConstructedEntity );
        }


        protected override void OnEventReleased()
        {
            mConstructedEntity =  null;
        }
    }
}
