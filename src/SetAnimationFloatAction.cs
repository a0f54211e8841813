/*
 * Sets an animation float on the principal through an event built from the provider's Parameter
 * and Value, posted by the event-action base.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public sealed class SetAnimationFloatAction : EventActionBase<SetAnimationFloatEvent, Data.SetAnimationFloatActionProvider>
    {
        public SetAnimationFloatAction(Data.SetAnimationFloatActionProvider actionProvider)
            : base(actionProvider) { }

        protected override SetAnimationFloatEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return SetAnimationFloatEvent.GetEvent(principal, mActionProvider.Parameter, mActionProvider.Value);
        }
    }
}
