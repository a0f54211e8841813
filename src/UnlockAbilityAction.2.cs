/*
 * Defines an event action whose only override, GetEvent, builds an UnlockTechForAbilityEvent from
 * the principal entity and the action thread. EventActionBase takes the event type first and the
 * provider type second, and the provider here comes from the Data namespace.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;
using Carbon.Core.Map;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;
using Carbon.Core.Map.Anchors;

using System.Runtime.CompilerServices;

using Lidgren.Network;

using static Carbon.Core.Assertion;

using Carbon.Attributes;

using Carbon.Simulation.Data;
using Carbon.Simulation.Commands;
using Carbon.Simulation.ActionSystem;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.GoalSystem;

using Carbon.Network;
using Carbon.Core.AnimatorSystem;

namespace Carbon.Simulation
{
    public sealed class UnlockAbilityAction 
        : EventActionBase<UnlockTechForAbilityEvent, Data.UnlockAbilityActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override UnlockTechForAbilityEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return default(UnlockTechForAbilityEvent);
        }
    }
}
