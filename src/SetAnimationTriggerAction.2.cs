using Carbon.Core.Entities;

namespace Carbon.Simulation
{
     /// <summary>
    /// Allows a agent to control the animator of an animation group in their visualization
    /// </summary>
    public sealed class SetAnimationTriggerAction : EventActionBase<SetAnimationTriggerEvent, SetAnimationTriggerActionProvider>
    {
        protected override SetAnimationTriggerEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new SetAnimationTriggerEvent();

            // The parameter and group id pick the animator value, which is fired with the
            // provider's trigger value.
            ev.AnimatorParameter = Provider.AnimatorParameter;
            ev.AnimationGroupId = Provider.AnimationGroupId;
            ev.TriggerValue = Provider.TriggerValue;

            return ev;
        }
    }
}
