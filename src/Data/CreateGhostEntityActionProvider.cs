/*
 * Provider for an AI action that creates a ghost entity from a chosen blueprint. The blueprint
 * reference is marked as required. CreateAction passes this provider to CreateGhostEntityAction,
 * which receives BlueprintToConstruct through it.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [EditorConfiguration(Description = "An AI action which will create a ghost entity from a provided blueprint")]
    public sealed class CreateGhostEntityActionProvider : ActionProviderBase
    {
        [RequiredReference]
        [PropertyMetadata(
            Name = "Blueprint To Construct",
            Category = "Entity Construction",
            Description = "The blueprint that will be constructed")]
        public Reference<EntityBlueprint> BlueprintToConstruct { get; set; }

        protected override ActionBase CreateAction()
        {
            return new CreateGhostEntityAction(this);
        }
    }
}
