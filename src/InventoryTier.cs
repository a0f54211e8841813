/*
 * One inventory tier: its status flags, an action for its first and for later activations, and
 * each action's state.
 */
using Carbon.Core;

namespace Carbon.Simulation
{
    public class InventoryTier
    {
        public InventoryTierStatus TierStatus;

        public ActionBase OnFirstActivation;
        public ActionBase OnRecurringActivation;

        public ActionStateContainer OnFirstActivationActionState;
        public ActionStateContainer OnRecurringActivationActionState;
    }
}
