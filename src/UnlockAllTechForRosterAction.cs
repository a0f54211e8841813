/*
 * Event action whose GetEvent returns an UnlockAllTechForRosterEvent built from the principal
 * alone, without using the thread or any provider settings.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class UnlockAllTechForRosterAction : EventActionBase<UnlockAllTechForRosterEvent, UnlockAllTechForRosterActionProvider>
    {
        public UnlockAllTechForRosterAction(UnlockAllTechForRosterActionProvider actionprovider) : base(actionprovider) { }

        protected override UnlockAllTechForRosterEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return UnlockAllTechForRosterEvent.GetEvent(principal);
        }
    }
}
