/*
 * Passes a batch of entities that are about to be killed, each with its kill payload, in a pooled
 * synchronous event that owns its own sorted collection. GetEvent fills the reserved event's
 * collection from the caller's pairs, and release empties it, so each pooled instance allocates
 * its collection once.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class EntitiesAboutToDieEvent : SynchronousEvent<EntitiesAboutToDieEvent>
    {
        public readonly SortedCollection<Entity<Sim>, KillEntityPayload> EntitiesAboutToDie;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntitiesAboutToDieEvent()
        {
            EntitiesAboutToDie = new SortedCollection<Entity<Sim>, KillEntityPayload>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntitiesAboutToDieEvent GetEvent(SortedCollection<Entity<Sim>, KillEntityPayload> entitiesAboutToDie)
        {
            // Copies the pairs, so the caller's collection can be reused straight away.
            EntitiesAboutToDieEvent ev = Reserve();
            foreach (SortedCollection<Entity<Sim>, KillEntityPayload>.Pair pair in entitiesAboutToDie)
            {
                ev.EntitiesAboutToDie.Add(pair.Key, pair.Value);
            }
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Without this clear, a reused event would list the previous batch along with the new
            // one.
            EntitiesAboutToDie.Clear();
        }
    }
}
