/*
 * Blueprint element that holds a requirement reference and the trigger volumes to add when the
 * element is instantiated. The volume collection is kept non-null from construction on.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System;
    using System.Runtime.CompilerServices;

    [AttributeType]
    public sealed class TriggerVolumesAttributes : EntityBlueprintElement
    {
        private Reference<RequirementBase> requirement;
        private TriggerVolumeDescriptorCollection triggerVolumes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TriggerVolumesAttributes() : base()
        {
            // Starts with an empty collection so that readers never get null.
            triggerVolumes = new TriggerVolumeDescriptorCollection();
        }

        /// <summary>
        /// Not marked RequiredReference, so this reference may stay unset.
        /// </summary>
        [PropertyMetadata(true, "Requirement", "Trigger Volume Config", "Requirements to meet to activate the volume trigger.")]
        public Reference<RequirementBase> Requirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => requirement;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => requirement = value;
        }

        [PropertyMetadata(true, "TriggerVolumes", "Trigger Volume Config", "The collection of trigger volumes to be added when this component is blueprint element is instantiated.")]
        public TriggerVolumeDescriptorCollection TriggerVolumes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => triggerVolumes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Rejects null with ArgumentNullException. Together with the constructor, this
                // keeps the field non-null at all times, while an empty collection is still
                // accepted.
                triggerVolumes = value ?? throw new ArgumentNullException(nameof(value));
            }
        }
    }
}
