/*
 * Targeting-state provider whose GetTargetingState returns a newly created no-targets state on
 * every call, never a shared one.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class TakeNoTargets : TargetingStateProvider
    {
        public override TargetingStateBase GetTargetingState()
        {
            return new NoTargetsTargetingState();
        }
    }
}
