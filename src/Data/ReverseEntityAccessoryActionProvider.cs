/*
 * Configures an action that runs another referenced action provider on the executing entity from
 * the target entity. This reverses the direction used by the accessory base. CreateAction wraps
 * this provider in a ReverseEntityAccessoryAction.
 */
using Carbon.Attributes;
using Carbon.Core;
using System;
using Carbon.Simulation.Data.Journal;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class ReverseEntityAccessoryActionProvider : EntityAccessoryActionProviderBase
    {
        /// <summary>
        /// Points at another provider rather than an action, so the nested action's settings come
        /// from that provider.
        /// </summary>
        private Reference<ActionProviderBase> _action;

        [PropertyMetadata(true, "Action To Execute", "Action Settings", "The action to execute on the Executing Entity from the Target Entity.")]
        [RequiredReference]
        public Reference<ActionProviderBase> ActionToExecute
        {
            get => _action;
            set => _action = value;
        }

        protected override ActionBase CreateAction()
        {
            return new ReverseEntityAccessoryAction(this);
        }

        public ReverseEntityAccessoryActionProvider()
            : base()
        {

        }
    }
}
