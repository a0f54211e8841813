/*
 * Provider for an AI action that constructs a ghost entity step by step. It has no settings of its
 * own, and CreateAction passes the provider itself to ConstructGhostEntityAction.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation;

using ComponentModel = System.ComponentModel;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [EditorConfiguration(Description = "An AI action which will progressively construct a ghost entity", EntityUsage = EntityUsage.None, ValidAIEntity = true)]
    public sealed class ConstructGhostEntityActionProvider : ActionProviderBase
    {
        protected override ActionBase CreateAction()
        {
            return new ConstructGhostEntityAction(this);
        }
    }
}
