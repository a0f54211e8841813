/*
 * Builds a TriggerPortraitAnimationEvent from the provider's duration, curve and animation type.
 * It ignores the principal and thread, so one provider always yields the same event settings.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Triggers an event to start a portrait animation
    /// </summary>
    public sealed class TriggerPortraitAnimationAction : EventActionBase<TriggerPortraitAnimationEvent, TriggerPortraitAnimationActionProvider>
    {
        protected override TriggerPortraitAnimationEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new TriggerPortraitAnimationEvent();

            // Duration is set through its FP member from the provider's AnimationDuration.
            ev.Duration.FP = Provider.AnimationDuration;
            ev.Curve = Provider.Curve;
            ev.Type = Provider.AnimationType;

            return ev;
        }
    }
}
