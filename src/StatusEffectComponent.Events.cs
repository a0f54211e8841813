/*
 * Two pooled external events about status effects on a sim entity. One reports that a status
 * effect instance was removed, with its attributes and index. The other reports a stack change,
 * with the operation and the source commander. Both follow the same life cycle: the static
 * constructor registers Release_Internal with DisposableResourceTracker, GetEvent fills an
 * instance from RetrievalFunction, Clone calls GetEvent with the current values, and
 * OnEventReleased resets every property to Invalid, null or -1.
 */
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class StatusEffectInstanceRemovedEvent : ExternalEvent<StatusEffectInstanceRemovedEvent>
    {
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public StatusEffectAttributes Attributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// OnEventReleased sets this to -1, so -1 is the value a released event holds.
        /// </summary>
        public int Index { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static StatusEffectInstanceRemovedEvent()
        {
            DisposableResourceTracker.RegisterDisposableResource<StatusEffectInstanceRemovedEvent>(Release_Internal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override StatusEffectInstanceRemovedEvent Clone()
        {
            // Clone passes the same Attributes reference, so both events share one
            // StatusEffectAttributes object and only the event itself is new.
            return GetEvent(this.Entity, this.Attributes, this.Index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StatusEffectInstanceRemovedEvent GetEvent(Entity<Sim> entity, StatusEffectAttributes attributes, int index)
        {
            StatusEffectInstanceRemovedEvent ev = RetrievalFunction();
            ev.Entity = entity;
            ev.Attributes = attributes;
            ev.Index = index;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Entity = Entity<Sim>.Invalid;
            this.Attributes = null;
            this.Index = -1;
        }
    }

    public sealed class StatusEffectStackModifiedEvent : ExternalEvent<StatusEffectStackModifiedEvent>
    {
        public ModificationOperation Modification { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public StatusEffectAttributes Attributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> SourceCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static StatusEffectStackModifiedEvent()
        {
            DisposableResourceTracker.RegisterDisposableResource<StatusEffectStackModifiedEvent>(Release_Internal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override StatusEffectStackModifiedEvent Clone()
        {
            // GetEvent takes the operation first and the entity second. Entity and SourceCommander
            // have the same type, so swapping them would still compile; their order has to be kept
            // by hand.
            return GetEvent(this.Modification, this.Entity, this.Attributes, this.SourceCommander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StatusEffectStackModifiedEvent GetEvent(ModificationOperation modification, Entity<Sim> entity, StatusEffectAttributes attributes, Entity<Sim> sourceCommander)
        {
            StatusEffectStackModifiedEvent ev = RetrievalFunction();
            ev.Modification = modification;
            ev.Entity = entity;
            ev.Attributes = attributes;
            ev.SourceCommander = sourceCommander;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Modification = ModificationOperation.Invalid;
            this.Entity = Entity<Sim>.Invalid;
            this.Attributes = null;
            this.SourceCommander = Entity<Sim>.Invalid;
        }
    }
}
