/*
 * Targeting-state provider whose GetTargetingState hands back a freshly created
 * closest-within-weapon-range state on every call.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class TakeClosestTargetInRange : TargetingStateProvider
    {
        public override TargetingStateBase GetTargetingState()
        {
            return new TargetClosestWithinWeaponRangeTargetingState();
        }
    }
}
