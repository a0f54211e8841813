using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Triggers an event to stop a bound FX
    /// </summary>
    public class StopBoundFXAction : EventActionBase<StopBoundFXEvent, StopBoundFXActionProvider>
    {
        protected override StopBoundFXEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new StopBoundFXEvent();
            // The binding identifies which bound FX to stop, so it has to match the one used when
            // the FX was triggered.
            ev.Binding = Provider.Binding;
            return ev;
        }
    }
}
