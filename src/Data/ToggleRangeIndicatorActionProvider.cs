/*
 * Designer data for an action that shows or changes a range indicator. It names the blueprint to
 * display, a fixed radius, a flag that switches to the entity's leading weapon range instead, and
 * how the indicator is modified. CreateAction hands all of these to a ToggleRangeIndicatorAction.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;
using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class ToggleRangeIndicatorActionProvider : ActionProviderBase
    {
        /// <summary>
        /// The indicator blueprint is a required reference, so the action always has something to
        /// display.
        /// </summary>
        private Reference<EntityBlueprint> rangeIndicator;
        /// <summary>
        /// The radius is a fixed-point Real that the editor keeps at zero or above.
        /// </summary>
        private Real radius;
        /// <summary>
        /// When this flag is set, the description says the weapon's range replaces the radius, so
        /// the radius value no longer sets the size.
        /// </summary>
        private bool useWeaponRange;
        /// <summary>
        /// This setting chooses the kind of change applied to the indicator, while the fields above
        /// choose what is shown and how large.
        /// </summary>
        private ModificationOperation modifyAction;

        [PropertyMetadata(true, "Range Indicator", "Targeting",
            "The entity blueprint that is displayed when the range indicator is being shown.")]
        [RequiredReference]
        public Reference<EntityBlueprint> RangeIndicator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => rangeIndicator;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => rangeIndicator = value;
        }

        [PropertyMetadata(true, "Range Indicator Radius", "Targeting",
            "The radius of the range indicator")]
        [ValueRange(MinValue = 0)]
        public Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => radius;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => radius = value;
        }

        [PropertyMetadata(true, "Use Weapon Range", "Targeting",
            "If true, instead of showing the size provided, it uses the range of the leading weapon for the entity")]
        public bool UseWeaponRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => useWeaponRange;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => useWeaponRange = value;
        }

        [PropertyMetadata(true, "Modify Action", "Action Settings",
            "How the range indicator gets modified.")]
        public ModificationOperation ModifyAction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => modifyAction;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => modifyAction = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The action receives this provider and reads the blueprint, radius, weapon-range flag
            // and operation from it.
            return new ToggleRangeIndicatorAction(this);
        }
    }
}
