/*
 * Abstract action provider base that adds two editable settings about the accessory: an entity
 * relation for retargeting it and a requirement reference to check against it. This class only
 * declares the two properties and does no retargeting or checking itself.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Simulation.Data;

    public abstract class EntityAccessoryActionProviderBase : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityAccessoryActionProviderBase() { }

        [PropertyMetadata
        (
            true,
            "Accessory Relative Entity",
            "ActionSettings",
            "Optional retargeting of the accessory entity."
        )]
        public EntityRelationDescription AccessoryRelativeEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata
        (
            true,
            "Accessory Requirement",
            "Action Settings",
            "A requirement that must be satisfied against the accessory before running the action. No requirement will always run the action."
        )]
        public Reference<RequirementBase> AccessoryRequirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
