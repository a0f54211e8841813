/*
 * Keeps a per-player kill score by subscribing to killed-entities events and adding, for each
 * killed entity, a weight from the stat's blueprint weight map to the killing commander's slot.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class EntitiesKilledScoreStatUpdater : SimPerPlayerStatUpdaterBase<EntitiesKilledScoreStatAttributes>
    {
        public EntitiesKilledScoreStatUpdater(EntitiesKilledScoreStatAttributes attributes) 
            : base(attributes) { }

        #region System Bindings
        protected sealed override void OnBindEventSystem(IEventSystem service)
        {
            service.AddHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
        }

        protected sealed override void OnUnbindEventSystem(IEventSystem service)
        {
            service.RemoveHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
        }
        #endregion

        #region Event Handling
        private void OnEntitiesKilledEvent(EntitiesKilledEvent ev)
        {
            foreach (SortedCollection<Entity<Sim>, KillEntityPayload>.Pair pair in ev.KilledEntities)
            {
                KillEntityPayload killEntityPayload = pair.Value;
                // AddToScore skips the kill when the killing commander is None or the killed
                // entity fails the entity filter; blueprints missing from the weight map score 1.
                AddToScore(killEntityPayload.KilledEntity, killEntityPayload.KillingEntityCommander, mAttributes.EntityFilter, mAttributes.WeightMap);
            }
        }
        #endregion
    }
}
