/*
 * Event action that builds an UnlockTechForAbilityEvent for the principal from the provider's
 * ability, cast to AbilityAttributes, and its tech tree level.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class UnlockAbilityAction : EventActionBase<UnlockTechForAbilityEvent, UnlockAbilityActionProvider>
    {
        public UnlockAbilityAction(UnlockAbilityActionProvider actionprovider) : base(actionprovider) { }

        protected override UnlockTechForAbilityEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return UnlockTechForAbilityEvent.GetEvent(principal, (AbilityAttributes)mActionProvider.AbilityAttributes,mActionProvider.TechTreeLevel);
        }
    }
}
