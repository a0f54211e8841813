using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Aggro configuration for entities as part of the blueprint data.
    /// </summary>
    [AttributeType]
    public sealed class AggroAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// All three values are clamped at zero by their setters, so none of them can hold a
        /// negative value.
        /// </summary>
        private Real __range;

        /// <summary>
        /// Measured in seconds, according to the property docs.
        /// </summary>
        private Real __leashCooldown;

        private Real __leashRange;

        /// <summary>
        /// Gets or sets the aggro range.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Range", "Aggro", "The aggro range of an entity.")]
        public Real Range
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __range;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __range = value < Real.Zero ? Real.Zero : value;
        }

        /// <summary>
        /// Leash cooldown is the amount of time (in seconds) when an entity has returned to its leash boundary and cannot be aggro-ed for a period of time.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Leash Cooldown", "Aggro", "The cooldown time (in seconds) of an entity after which it can re-aggro.")]
        public Real LeashCooldown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __leashCooldown;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __leashCooldown = value < Real.Zero ? Real.Zero : value;
        }

        /// <summary>
        /// Leash boundary is the maximum distance that this entity will travel from its original position due to aggro, after which it will return to its original goal's position/destination.
        /// (e.g. return to idle location or continue to attack move destination)
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Leash Range", "Aggro", "\r\n                The max distance that this entity will travel from its original position due to aggro, after which it will return to its original goal's position/destination.\r\n                (e.g. return to idle location or continue to attack move destination)")]
        public Real LeashRange
        {
            // A LeashRange of 0 is accepted here; the setter gives 0 no special meaning of its
            // own.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __leashRange;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __leashRange = value < Real.Zero ? Real.Zero : value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AggroAttributes()
        {
        }
    }
}
