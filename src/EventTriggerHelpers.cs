/*
 * Record types pairing a configured action with the state container it runs with. The stateful
 * form also keeps the trigger it belongs to, and the stateless form offers None, a record with no
 * action and no container.
 */
using Carbon.Core;
using Carbon.Core.Events;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct StatefulEventTriggerActionRecord<TStatefulEventTrigger, TEventID>
        where TStatefulEventTrigger : StatefulEventTriggerBase<TEventID>
        where TEventID : struct, IConvertible, IFormattable, IComparable
    {
        public readonly ActionBase Action;
        public readonly ActionStateContainer ActionStateContainer;
        public readonly StatefulEventTriggerBase<TEventID> StatefulEventTrigger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatefulEventTriggerActionRecord(ActionBase action, ActionStateContainer stateContainer, StatefulEventTriggerBase<TEventID> statefulEventTrigger)
        {
            Action = action;
            ActionStateContainer = stateContainer;
            StatefulEventTrigger = statefulEventTrigger;
        }
    }

    public struct StatelessEventTriggerActionRecord
    {
        /// <summary>
        /// EntityModeInitializer builds these records with a null container, and
        /// EntityModeProcessor reads only Action.
        /// </summary>
        public static readonly StatelessEventTriggerActionRecord None;

        public readonly ActionBase Action;
        public readonly ActionStateContainer ActionStateContainer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatelessEventTriggerActionRecord(ActionBase action, ActionStateContainer actionStateContainer)
        {
            Action = action;
            ActionStateContainer = actionStateContainer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static StatelessEventTriggerActionRecord()
        {
            None = new StatelessEventTriggerActionRecord(null, null);
        }
    }
}
