/*
 * Defines a pooled external event that publishes the buff requests processed in a frame. Each
 * instance owns one Requests collection, created in its constructor and kept across pool reuse.
 * GetEvent copies the caller's requests into that collection. Clone builds a temporary collection
 * of the same request references and passes it through GetEvent.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class BuffRequestsProcessedEvent : ExternalEvent<BuffRequestsProcessedEvent>
    {
        public readonly Collection<ModifyBuffRequest<Sim>> Requests;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BuffRequestsProcessedEvent()
        {
            // The field is readonly, so this collection lives as long as the pooled instance. Each
            // reuse refills it through CopyFrom instead of replacing it.
            Requests = new Collection<ModifyBuffRequest<Sim>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override BuffRequestsProcessedEvent Clone()
        {
            // Only the list is new. Its elements are the same request objects as in this event.
            Collection<ModifyBuffRequest<Sim>> requests = new Collection<ModifyBuffRequest<Sim>>();
            int requestsCount = Requests.Count;
            for (int requestIndex = 0; requestIndex < requestsCount; ++requestIndex)
            {
                // Don't clone, the ModifyBuffRequest is effectively immutable.
                requests.Add(Requests[requestIndex]);
            }

            return GetEvent(requests);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuffRequestsProcessedEvent GetEvent(Collection<ModifyBuffRequest<Sim>> requestCollection)
        {
            BuffRequestsProcessedEvent toReturn = CarbonPool<BuffRequestsProcessedEvent>.Reserve();
            // The caller's collection is copied, not kept. The caller may clear or release its own
            // list after this returns without emptying the event.
            toReturn.Requests.CopyFrom(requestCollection);
            return toReturn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
