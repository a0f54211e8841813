/*
 * Event action whose GetEvent returns an AIGroupReturnBaseEvent naming only the principal; no
 * provider settings and nothing from the thread go into it.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class TriggerAIGroupReturnBaseAction : EventActionBase<AIGroupReturnBaseEvent, TriggerAIGroupReturnBaseProvider>
    {
        public TriggerAIGroupReturnBaseAction(TriggerAIGroupReturnBaseProvider actionProvider) : base(actionProvider) { }

        protected override AIGroupReturnBaseEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return AIGroupReturnBaseEvent.GetEvent(principal);
        }
    }
}
