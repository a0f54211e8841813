/*
 * Publishes a TriggerSpeechActionEvent that carries only the principal; no provider settings are
 * read. EventActionBase returns success right after publishing.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that triggers speech for an entity.
    /// </summary>
    public sealed class TriggerSpeechAction : EventActionBase<TriggerSpeechActionEvent, TriggerSpeechActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override TriggerSpeechActionEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return new TriggerSpeechActionEvent(principal);
        }
    }
}
