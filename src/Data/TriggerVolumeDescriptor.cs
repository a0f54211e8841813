/*
 * Describes one trigger volume on an entity blueprint: its name, radius, height handling, the
 * action providers to run on entry and exit, and whether it fires only once. It is a struct, so
 * each assignment, or each read through a property, copies the whole value.
 * TriggerVolumeDescriptorCollection keys these descriptors by Name.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.Numerics.Q64;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Because this is a value type, changing a descriptor taken out of a collection changes only
    /// the local copy, not the stored item.
    /// </summary>
    public struct TriggerVolumeDescriptor
    {
        private string name;
        private Real radius;
        private HeightConstraint heightConstraints;
        private Reference<ActionProviderBase> onTriggerVolumeEntered;
        private Reference<ActionProviderBase> onTriggerVolumeExited;
        private bool triggerOnce;

        /// <summary>
        /// Name serves as the key in TriggerVolumeDescriptorCollection; a default struct has a null
        /// Name.
        /// </summary>
        [PropertyMetadata(true, "TriggerVolumeID", "Trigger Volume Config", "The name for the trigger volume.")]
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => name;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => name = value;
        }

        /// <summary>
        /// ValueRange allows 0 as the smallest radius; the setter stores any value without checking
        /// it.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Radius", "Trigger Volume Config", "The radius of the trigger volume.")]
        public Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => radius;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => radius = value;
        }

        [PropertyMetadata(true, "Height Constraint", "Trigger Volume Config", "How the trigger volume handles entities on a different height that itself.")]
        public HeightConstraint HeightConstraints
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => heightConstraints;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => heightConstraints = value;
        }

        /// <summary>
        /// Entry and exit each take their own action provider reference. Neither is marked
        /// required, so either may be left unset.
        /// </summary>
        [PropertyMetadata(true, "On Trigger Volume Entered", "Trigger Volume Config", "The action that runs when a trigger volume is entered.")]
        public Reference<ActionProviderBase> OnTriggerVolumeEntered
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => onTriggerVolumeEntered;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => onTriggerVolumeEntered = value;
        }

        [PropertyMetadata(true, "On Trigger Volume Exited", "Trigger Volume Config", "The action that runs when a trigger volume is exited.")]
        public Reference<ActionProviderBase> OnTriggerVolumeExited
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => onTriggerVolumeExited;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => onTriggerVolumeExited = value;
        }

        /// <summary>
        /// Defaults to false, as does every flag of a default struct.
        /// </summary>
        [PropertyMetadata(true, "Trigger Once", "Trigger Volume Config", "If checked, will only process actions for the first entity that enters the volume and despawn itself.")]
        public bool TriggerOnce
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => triggerOnce;


            [MethodImpl(MethodImplOptions.NoInlining)]
            set => triggerOnce = value;
        }
    }
}
