/*
 * Asks that tag modifications be added to or removed from a sim entity. TagsProcessor's handler
 * applies each entry whose tag is defined, then recalculates the entity's live tag flags. GetEvent
 * copies the given modifications into the event's own collection and OnEventReleased clears it, so
 * the caller's collection is never kept. The static constructor registers Release_Internal with
 * DisposableResourceTracker for this event type.
 */
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;


namespace Carbon.Simulation
{
    public class ApplyTagsModificationEvent : ExternalEvent<ApplyTagsModificationEvent>
    {
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Each event instance has one collection that it keeps across releases. GetEvent appends
        /// to it with AddRange, so it depends on OnEventReleased having emptied it.
        /// </summary>
        public readonly Collection<IdentifiedTagModification> Modifications = new Collection<IdentifiedTagModification>(2);
        public ModificationOperation Operation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ApplyTagsModificationEvent()
        {
            DisposableResourceTracker.RegisterDisposableResource<ApplyTagsModificationEvent>(Release_Internal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ApplyTagsModificationEvent Clone()
        {
            // The clone gets its own collection holding copies of the same structs. Their IDs are
            // kept, and Removal matches entries by ID.
            return GetEvent(this.Entity, this.Modifications, this.Operation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ApplyTagsModificationEvent GetEvent(Entity<Sim> entity, Collection<IdentifiedTagModification> modifications, ModificationOperation operation)
        {
            ApplyTagsModificationEvent ev = RetrievalFunction();
            ev.Entity = entity;
            ev.Modifications.AddRange(modifications);
            ev.Operation = operation;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Entity = Entity<Sim>.Invalid;
            this.Modifications.Clear();
            this.Operation = ModificationOperation.Invalid;
        }
    }
}
