/*
 * Counts kills for each player. While it is bound to the event system it handles every
 * EntitiesKilledEvent. For each killed entity in the batch, it passes the killed entity, the
 * killer's commander and the configured entity filter to the base counter.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.NamedWaitHandle;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    public sealed class EntitiesKilledCountStatUpdater : SimPerPlayerStatUpdaterBase<EntitiesKilledCountStatAttributes>
    {
        public EntitiesKilledCountStatUpdater(EntitiesKilledCountStatAttributes attributes)
             : base(attributes)
        { }

        protected sealed override void OnBindEventSystem(IEventSystem service)
        {
            service.AddHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
        }

        protected sealed override void OnUnbindEventSystem(IEventSystem service)
        {
            service.RemoveHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
        }

        private void OnEntitiesKilledEvent(EntitiesKilledEvent ev)
        {
            foreach (SortedCollection<Entity<Sim>, KillEntityPayload>.Pair killedEntity in ev.KilledEntities)
            {
                KillEntityPayload payload = killedEntity.Value;
                // Each killed entity adds one, so a batch of three kills makes three calls.
                // Whether each one counts depends on the filter inside AddToCount.
                AddToCount(payload.KilledEntity, payload.KillingEntityCommander, mAttributes.EntityFilter, Real.One);
            }
        }
    }
}
