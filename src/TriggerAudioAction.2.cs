/*
 * Builds the event that asks for audio to play by copying each audio setting from the provider
 * into a new TriggerAudioActionEvent. The principal and thread are not read, so for a given
 * provider every run yields an event with the same settings.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Triggers an event to play an audio
    /// </summary>
    public sealed class TriggerAudioAction : EventActionBase<TriggerAudioActionEvent, TriggerAudioActionProvider>
    {
        protected override TriggerAudioActionEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new TriggerAudioActionEvent();
            ev.SoundSelection = Provider.Audio;
            // VolumeModifier is written through its FP member, straight from the provider's value.
            ev.VolumeModifier.FP = Provider.VolumeModifier;
            ev.StopBehaviourMode = Provider.StopBehaviourMode;
            ev.ResourceSignature = Provider.ResourceSignature;
            ev.AllowConcurrentAudio = Provider.AllowConcurrentAudio;
            ev.AllowStacking = Provider.AllowStacking;
            ev.OverwriteCategories = Provider.OverwriteCategories;
            // AudibleDistance is likewise written through its FP member.
            ev.AudibleDistance.FP = Provider.AudibleDistance;
            ev.BoundToPrincipal = Provider.BoundToPrincipal;
            // The provider's BoundStopActionOnEnd is stored under the event's BoundStopAction
            // field.
            ev.BoundStopAction = Provider.BoundStopActionOnEnd;
            ev.MaxBoundAudibleCount = Provider.MaxBoundAudibleCount;
            return ev;
        }
    }
}
