/*
 * Synchronous event that carries an entity and an ActionCollectionAttributes. GetEvent fills both
 * on an instance from the parameterless base GetEvent, and the private setters leave that as the
 * only place they are written.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Events;
    using Carbon.Core.Entities;
    using Carbon.Simulation.Data;

    public sealed class TriggerStartingActionsEvent : SynchronousEvent<TriggerStartingActionsEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TriggerStartingActionsEvent GetEvent(Entity<Sim> entity, ActionCollectionAttributes actionCollectionAttributes)
        {
            var ev = GetEvent();
            // Both values are set before the event is returned, so handlers see them filled.
            ev.Entity = entity;
            ev.ActionCollectionAttributes = actionCollectionAttributes;
            return ev;
        }

        public Entity<Sim> Entity { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ActionCollectionAttributes ActionCollectionAttributes { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            base.OnEventReleased();
        }
    }
}
