using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;

namespace Carbon.Simulation
{
    /// <summary>
    /// Triggers an event to play a vfx bound to a specific point or entty
    /// </summary>
    public class TriggerBoundFXAction : EventActionBase<TriggerBoundFXEvent, TriggerBoundFXActionProvider>
    {
        protected override TriggerBoundFXEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new TriggerBoundFXEvent();
            // The whole provider travels with the event, so the receiver reads the FX settings
            // directly from it.
            ev.Provider = Provider;
            return ev;
        }
    }
}
