/*
 * Data for a requirement on an entity's recent status over a duration. Each EntityStatusState
 * property constrains one condition, and the field descriptions say the either setting skips that
 * check. Only the settings live here. The base RequirementValidator has no entry for this type, so
 * it logs and returns true unless a derived validator registers a handler.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class EntityStatusRequirement : RequirementBase
    {
        /// <summary>
        /// The minimum of 0 applies to the configured value, so a Duration of 0 is allowed.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Duration", "Status", "The amount of time this entity status must be met for the requirement to be satisfied.")]
        public Real Duration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Stationary", "Status", "If set to true, requires the entity's position to not have changed. If set to false, requires the entity's position to have changed. If set to either, then movement status is not checked.")]
        public EntityStatusState Stationary
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Attacking", "Status", "If set to true, requires the entity to be attacking. If set to false, requires the entity to not be attacking. If set to either, then attacking status is not checked.")]
        public EntityStatusState Attacking
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Active", "Status", "If set to true, requires the entity to be active. If set to false, requires the entity to be inactive. If set to either, then active status is not checked.")]
        public EntityStatusState Active
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// The hit, heal and torn-down checks look back over Duration: true asks for an event
        /// within it, and false asks for none during it.
        /// </summary>
        [PropertyMetadata(true, "Since Being Hit By Damage", "Status", "If set to true, requires the entity to have been hit by Damage within the duration. If set to false, requires the entity to have not been hit by Damage for the duration. If set to either, then being hit by Damage status is not checked.")]
        public EntityStatusState BeingHitByDamage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Since Being Hit By Heal", "Status", "If set to true, requires the entity to have been hit by Heal within the duration. If set to false, requires the entity to have not been hit by Heal for the duration. If set to either, then being hit by Heal status is not checked.")]
        public EntityStatusState BeingHitByHeal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Since Torn Down", "Status", "If set to true, requires the entity to have been torn down within the duration. If set to false, requires the entity to not have been torn down for the duration. If set to either, then being torn down status is not checked.")]
        public EntityStatusState BeingTornDown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityStatusRequirement()
        {
        }
    }
}
