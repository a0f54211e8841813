/*
 * Defines a stateful event trigger, keyed by ability trigger event IDs, that points to an action
 * which is run and undone as its triggers fire.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Core.Utility;

namespace Carbon.Simulation.Data
{
    public sealed class AbilityStatefulEventTrigger : StatefulEventTriggerBase<AbilityTriggerEventID>
    {
        /// <summary>
        /// Marked as a required reference, so the trigger is expected to name an action provider
        /// rather than be left empty.
        /// </summary>
        [PropertyMetadata(true, "Action Provider", "Event trigger", "The action to be executed and undone when the appropriate triggers are activated")]
        [RequiredReference()]
        public Reference<ActionProviderBase> ActionProvider { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
