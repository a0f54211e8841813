/*
 * Reports the outcome of one attempt by a producer entity to add an item to a production queue, as
 * a pooled external event. GetEvent copies the result, item id, blueprint, producer and queue tag
 * into a reserved instance. Clone passes the same five values back through GetEvent, and release
 * resets them. The commander is not stored: it is looked up from the producer each time it is
 * read.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AddToProductionQueue Event is used to indicate the result of an entity attempting to add & item to a production queue.
    /// </summary>
    public class EntityAddToProductionQueueEvent : ExternalEvent<EntityAddToProductionQueueEvent>
    {
        public ProductionEnqueueResult              ProductionResult { get { return mProductionResult; } private set { mProductionResult = value; } }
        public int                                  ItemID { get { return mItemID; } private set { mItemID = value; } }
        public EntityBlueprint                      Blueprint { get { return mBlueprint; } private set { mBlueprint = value; } }
        public Entity<Sim>                          Producer { get { return mProducer; } private set { mProducer = value; } }
        public Tag                                  QueueTag { get { return mQueueTag; } private set { mQueueTag = value; } }

        /// <summary>
        /// The producer's commander.
        /// </summary>
        public Entity<Sim>                          Commander { get { return CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(mProducer); } }

        private ProductionEnqueueResult             mProductionResult;
        private int                                 mItemID;
        private EntityBlueprint                     mBlueprint;
        private Entity<Sim>                         mProducer;
        private Tag                                 mQueueTag;


        public static EntityAddToProductionQueueEvent GetEvent( ProductionEnqueueResult result, int itemID, EntityBlueprint blueprint, Entity<Sim> producer, Tag queueTag)
        {
            EntityAddToProductionQueueEvent evnt = Reserve();

            evnt.mProductionResult =   result;
            evnt.mItemID =             itemID;
            evnt.mBlueprint =          blueprint;
            // Once the event is released the producer is null, so reading Commander then passes
            // null to the lookup.
            evnt.mProducer =           producer;
            evnt.mQueueTag =           queueTag;
            
            return evnt;
        }


        /// <summary>
        /// Clone copies only the five stored fields; the copy's commander follows from the copied
        /// producer.
        /// </summary>
        public override EntityAddToProductionQueueEvent Clone()
        {
            return GetEvent( mProductionResult, mItemID, mBlueprint, mProducer, mQueueTag );
        }


        protected override void OnEventReleased()
        {
            // Release leaves Fail as the result and -1 as the item id, so reading a released event
            // does not look like a successful enqueue of a real item.
            mProductionResult =              ProductionEnqueueResult.Fail;
            mItemID =                        -1;
            mBlueprint =                     null;
            mProducer =                      null;
            mQueueTag =                      null;
        }
    }
}
