/*
 * Sends one frame's batch of hit payloads, each naming a source, a target, a hit type and an
 * incoming direction. GetEvent takes a pooled event, or builds one when the pool has none,
 * attaches the batch, and sets the shared collection factory's directive from the batch length.
 * Releasing the event releases the batch's reserved allocation. Payload equality and hashing use
 * source, target and hit type, so two hits that differ only in direction count as the same hit.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Factories;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class HitEvent : ExternalEvent<HitEvent>
    {
        public Collection<EventPayload> Payloads;

        /// <summary>
        /// One factory is shared by every HitEvent. Each GetEvent call overwrites its Directive.
        /// </summary>
        private static CollectionFactory<EventPayload> sCollectionFactory;

        // The pool creates its instances through this one.
        private HitEvent()
        {
        }

        private HitEvent(Collection<EventPayload> payloads)
        {
            Payloads = payloads;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static HitEvent()
        {
            // The static constructor sets up the factory once, with medium size and cloning
            // disabled.
            CollectionFactory<EventPayload>.Create(ref sCollectionFactory, SizeKind.Medium, CollectionCloneability.Disabled);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The batch attached in GetEvent has its reserved allocation released along with the
            // event.
            Payloads.ReleaseReservedAllocation();
            base.OnEventReleased();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HitEvent GetEvent(Collection<EventPayload> payloads)
        {
            HitEvent ev;
            if (!GetEventFromPool(out ev))
            {
                ev = new HitEvent(payloads);
            }
            // A pooled event carries the batch it is fetched for, not an earlier one.
            ev.Payloads = payloads;
            // ReleaseAll is chosen for a batch that is non-empty and no longer than
            // SizeKind.Small. An empty batch or a larger one gets None.
            sCollectionFactory.Directive = payloads.Length > 0 && payloads.Length <= SizeKind.Small
                ? CollectionDirective.ReleaseAll
                : CollectionDirective.None;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override HitEvent Clone()
        {
            // The clone is built with the constructor, not taken from the pool, and receives this
            // event's collection reference rather than a copy.
            return this.CloneTo(new HitEvent(Payloads));
        }

        public struct EventPayload : IEquatable<EventPayload>
        {
            public static readonly EventPayload None = new EventPayload(Entity<Sim>.Invalid, Entity<Sim>.Invalid, HitType.None,
                Vector3.Zero);

            public readonly Entity<Sim> Source;
            public readonly Entity<Sim> Target;
            public readonly HitType HitType;
            public readonly Vector3 IncomingDirection;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public EventPayload(Entity<Sim> source, Entity<Sim> target, HitType type, Vector3 incomingDirection)
            {
                Source = source;
                Target = target;
                HitType = type;
                IncomingDirection = incomingDirection;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool IsValid()
            {
                return Target.IsAlive;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(EventPayload other)
            {
                // IncomingDirection is left out of equality, so two hits with the same source,
                // target and type are equal whatever their direction.
                return Source.Equals(other.Source) && Target.Equals(other.Target) && HitType == other.HitType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                return obj is EventPayload && Equals((EventPayload)obj);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Source.GetHashCode();
                    // Worked example: Damage (1) gives Source ^ Target, and Heal (2) gives
                    // Source*2 ^ Target. None (0) multiplies the source hash to 0, leaving only
                    // the target's hash. The unchecked block lets the multiplication wrap.
                    hashCode = (hashCode * (int)HitType) ^ Target.GetHashCode();
                    return hashCode;
                }
            }
        }

        public enum HitType
        {
            None = 0,
            Damage,
            Heal,
        }
    }
}
