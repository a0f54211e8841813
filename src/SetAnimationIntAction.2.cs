using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Allows a agent to control the animator of an animation group in their visualization
    /// </summary>
    public sealed class SetAnimationIntAction : EventActionBase<SetAnimationIntEvent, SetAnimationIntActionProvider>
    {
        protected override SetAnimationIntEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new SetAnimationIntEvent();

            // The parameter and group id pick the animator value, which is set to the provider's
            // int.
            ev.AnimatorParameter = Provider.AnimatorParameter;
            ev.AnimationGroupId = Provider.AnimationGroupId;
            ev.IntValue = Provider.IntValue;

            return ev;
        }
    }
}
