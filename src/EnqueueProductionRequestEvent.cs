/*
 * Pooled synchronous event that carries a production order aimed at one lead producer. The
 * GetEvent overload with arguments takes an instance from the base class's parameterless GetEvent
 * and fills it. OnEventReleased empties the instance when the base class releases it. Because
 * every setter is private, the values can only be set through GetEvent, and they should be read
 * only between that call and the release.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class EnqueueProductionRequestEvent: SynchronousEvent<EnqueueProductionRequestEvent>
    {
        /// <summary>
        /// Unlike EnqueueProductionRequest, which lists several candidates, the event names a
        /// single producer.
        /// </summary>
        private Entity<Sim> mLeadProducer;
        private Entity<Sim> mPayerEntity;
        private EntityBlueprint mBlueprintToProduce;
        private int mAmountToProduce;
        private EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> mActionTable;

        public Entity<Sim> LeadProducer
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mLeadProducer; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mLeadProducer = value; }
        }

        public Entity<Sim> PayerEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mPayerEntity; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mPayerEntity = value; }
        }

        public EntityBlueprint BlueprintToProduce
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mBlueprintToProduce; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mBlueprintToProduce = value; }
        }

        public int AmountToProduce
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mAmountToProduce; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mAmountToProduce = value; }
        }

        public EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> ActionTable
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mActionTable; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mActionTable = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EnqueueProductionRequestEvent GetEvent(Entity<Sim> leadProducer, Entity<Sim> payerEntity, EntityBlueprint blueprintToProduce, int amountToProduce, EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> actionTable)
        {
            // The parameterless base GetEvent supplies the instance, and every field is then
            // overwritten, so nothing from an earlier use survives.
            var newEvent = GetEvent();

            newEvent.LeadProducer = leadProducer;
            newEvent.PayerEntity = payerEntity;
            newEvent.BlueprintToProduce = blueprintToProduce;
            newEvent.AmountToProduce = amountToProduce;
            newEvent.ActionTable = actionTable;

            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            mLeadProducer = null;
            mPayerEntity = null;
            mBlueprintToProduce = null;
            // Reference fields go to null and the amount goes to -1 rather than 0, so a read after
            // release can be told apart from an order of zero items.
            mAmountToProduce = -1;
            mActionTable = null;
        }
    }
}
