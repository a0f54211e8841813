/*
 * Provider with no settings for an action that tells AIOnly groups to return to the main base.
 * CreateAction wraps this provider in a TriggerAIGroupReturnBaseAction.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Serialisation;
using Carbon.Simulation.Coroutines.Fibers;
using Carbon.Simulation.StatusEffects.Messaging;
using LitJson;
using Carbon.Simulation;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [EditorConfiguration(Description = "Tells AIOnly groups to return to the main base")]
    public sealed class TriggerAIGroupReturnBaseProvider : ActionProviderBase
    {
        /// <summary>
        /// The constructor is empty because the class has no fields to initialise.
        /// </summary>
        public TriggerAIGroupReturnBaseProvider()
        {
        }

        protected override ActionBase CreateAction()
        {
            return new TriggerAIGroupReturnBaseAction(this);
        }
    }
}
