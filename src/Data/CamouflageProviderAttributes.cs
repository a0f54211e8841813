/*
 * Blueprint element that configures CamouflageProviderComponent, which the ComponentType attribute
 * links to it. It names the requirement an entity must meet to hide, and whether that requirement
 * must keep holding for the camouflage to stay on. It is marked unique on an entity with the
 * UniqueEntityFull option, and it cannot be instantiated at runtime.
 */
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Core.Editor.Validation;
using LitJson;
using Carbon.MathUtils;
using ComponentModel = System.ComponentModel;
using EditorAttributes = Carbon.Attributes.Editor;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [ComponentType(typeof(CamouflageProviderComponent))]
    [UniqueElement(UniqueElementOptions.UniqueEntityFull)]
    [TechTreeSetting(Category = TechTreeCategory.Entities, Definition = "Stores information about how this entity hides itself")]
    public sealed class CamouflageProviderAttributes : EntityBlueprintElement
    {
        [PropertyMetadata(
            Name = "Hide Requirement", // The display name on the property panel
            Category = "Requirement", // The category of the property on the property panel
            Description = "The requirement the entity entering the camouflage must have to hide itself")]
        [RequiredReference]
        [Editor(typeof(EditorAttributes.RequirementBaseEditor), typeof(EditorAttributes.IReferenceEditor))]
        public Reference<RequirementBase> HideRequirement { get; set; }
		
        [PropertyMetadata(
            Name = "Is Upkeep Requirement", // The display name on the property panel
            Category = "Requirement", // The category of the property on the property panel
            Description = "If set to true, the requirement is required to be satisfied to keep the camouflage on")]
        [RequiredReference]
        public bool IsUpkeepRequirement { get; set; }

        /// <summary>
        /// Starts with an empty requirement reference instead of null, and with upkeep off. Per the
        /// property descriptions, upkeep off means the requirement is not needed to keep the
        /// camouflage on.
        /// </summary>
        public CamouflageProviderAttributes() : base()
        {
            HideRequirement = Reference.GetEmptyReference<RequirementBase>();
            IsUpkeepRequirement = false;
        }
    }
}
