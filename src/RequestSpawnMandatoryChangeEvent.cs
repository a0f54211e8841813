/*
 * Carries a request in a pooled synchronous event. The request pairs a location name with a flag
 * that says whether that location may spawn the mandatory power-up. GetEvent copies the request
 * struct into a reserved event. Release resets it to default, which is a null name and false.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct SpawnMandatoryChangeRequest
    {
        public string LocationName;
        public bool CanSpawnMandatory;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SpawnMandatoryChangeRequest(string locationName, bool canSpawnMandatory)
        {
            LocationName = locationName;
            CanSpawnMandatory = canSpawnMandatory;
        }
    }

    public sealed class RequestSpawnMandatoryChangeEvent : SynchronousEvent<RequestSpawnMandatoryChangeEvent>
    {
        public SpawnMandatoryChangeRequest Request;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RequestSpawnMandatoryChangeEvent GetEvent(SpawnMandatoryChangeRequest request)
        {
            RequestSpawnMandatoryChangeEvent ev = Reserve();
            // The struct is copied, so later changes to the caller's request do not reach the
            // event.
            ev.Request = request;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Request = default;
        }
    }
    
}
