using Carbon.Core.Entities;

namespace Carbon.Simulation
{
     /// <summary>
    /// Allows a agent to control the animator of an animation group in their visualization
    /// </summary>
    public sealed class SetAnimationBoolAction : EventActionBase<SetAnimationBoolEvent, SetAnimationBoolActionProvider>
    {
        protected override SetAnimationBoolEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new SetAnimationBoolEvent();

            // The parameter and group id pick the animator value, which is set to the provider's
            // bool.
            ev.AnimatorParameter = Provider.AnimatorParameter;
            ev.AnimationGroupId = Provider.AnimationGroupId;
            ev.BoolValue = Provider.BoolValue;

            return ev;
        }
    }
}
