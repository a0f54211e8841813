/*
 * A state-based jump trigger that points to one required action provider. According to its
 * description, that action is run when the jump's trigger events switch the state on, and undone
 * when they switch it off.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Accessors;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    public sealed class JumpStatefulEventTrigger : StatefulEventTriggerBase<JumpTriggerEventID>
    {
        /// <summary>
        /// This refers to a provider, not an action, so the action that is run and undone comes
        /// from whatever that provider creates.
        /// </summary>
        private Reference<ActionProviderBase> actionProvider;

        [PropertyMetadata(true, "Action Provider", "Event trigger",
            "The action to be executed and undone when the appropriate triggers are activated")]
        [RequiredReference]
        public Reference<ActionProviderBase> ActionProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.actionProvider;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.actionProvider = value;
        }
    }
}
