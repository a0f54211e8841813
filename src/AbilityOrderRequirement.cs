using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    ///     <para>
    ///         Requirement that checks whether an entity has a an ability and if the ability has an AbilityOrder in a given
    ///         status.
    ///     </para>
    /// </summary>
    [AttributeType]
    public sealed class AbilityOrderRequirement : RequirementBase
    {
        /// <summary>
        ///     The ability to filter active abilities for
        /// </summary>
        private Reference<Data.AbilityAttributes> mAbility;
        /// <summary>
        ///     The ability status to filter active abilities for
        /// </summary>
        private AbilityOrderStatusFilter mOrderStatus;

        /// <summary>
        ///     The ability to filter for.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Ability", "Requirement Settings", "The ability to check an AbilityOrder for on the entity.")]
        public Reference<Data.AbilityAttributes> Ability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mAbility;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mAbility = value;
        }

        /// <summary>
        ///     The status the ability has to be in to pass the requirement.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Exclusive, typeof(AbilityOrderStatusFilter), AbilityOrderStatusFilter.None)]
        [PropertyMetadata(true, "Order Status", "Requirement Settings", "The status that the AbilityOrder must be in to pass the requirement.")]
        public AbilityOrderStatusFilter OrderStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mOrderStatus;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mOrderStatus = value;
        }

        /// <summary>
        /// A public parameterless constructor lets the attribute system create the requirement
        /// before its properties are set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityOrderRequirement()
        {
        }
    }
}
