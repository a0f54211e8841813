using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Registry that can perform an action from action data.
    /// </summary>
    /// <remarks>
    /// This is the action provider representation of <see cref="FireWeaponAction"/>.
    /// </remarks>
    [AttributeType]
    public sealed class FireWeaponActionProvider : ActionProviderBase
    {
        /// <summary>
        /// References are stored as given; the setters below never check them, so an empty
        /// reference is caught only by the editor's RequiredReference rule.
        /// </summary>
        private Reference<EntityBlueprint> __weaponBlueprint;
        private Reference<TargetingAttributes> __weaponTargetingAttributes;
        /// <summary>
        /// Starts at 1 to match the editor minimum, so a newly created provider fires one cycle
        /// rather than none.
        /// </summary>
        private int __cycleCount = 1;

        /// <summary>
        /// The weapon blueprint to be configured for this weapon.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Weapon Blueprint", "Action Settings", "The weapon blueprint to be fired by the action")]
        public Reference<EntityBlueprint> WeaponBlueprint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __weaponBlueprint;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __weaponBlueprint = value;
        }

        /// <summary>
        /// Passed straight to the created action together with the blueprint; both are required,
        /// and the weapon's targeting component is configured from this one.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Weapon Targeting Attributes", "Action Settings", "The TargetingAttributes used to configure the weapon's targeting component")]
        public Reference<TargetingAttributes> WeaponTargetingAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __weaponTargetingAttributes;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __weaponTargetingAttributes = value;
        }

        /// <summary>
        /// Gets or sets the number of cycles to fire the weapon
        /// </summary>
        [ValueRange(MinValue = 1)]
        [PropertyMetadata(true, "Cycle Count", "Action Settings", "The number of cycles to fire the weapon")]
        public int CycleCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __cycleCount;
            // Clamps only negatives, to 0, so a set from code can still store 0 even though the
            // editor minimum is 1. Example: -3 becomes 0 and 5 stays 5.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __cycleCount = value < 0 ? 0 : value;
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FireWeaponActionProvider()
        {
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new FireWeaponAction(this);
        }
    }
}
