/*
 * A requirement, exposed as an attribute type with editor metadata, about a status effect on an
 * entity. It names the status effect, the comparison to run on the stack count and the count to
 * compare with. By default the comparison is greater-than-or-equal with a count of 1.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [ AttributeType ]
    public sealed class StatusEffectRequirement : RequirementBase
    {
        /// <summary>
        /// Marked RequiredReference on its property, so a status effect must be set for the
        /// requirement.
        /// </summary>
        private Reference< StatusEffectAttributes > mStatusEffect;
        
        /// <summary>
        /// The default comparison, paired with the default count of 1, reads as at least one stack.
        /// </summary>
        private OperationType mStackCountOperation = OperationType.GreaterThanOrEqualTo;
        
        private int mStackCount = 1;

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public StatusEffectRequirement()
        { }

        [ RequiredReference ]
        [ PropertyMetadata( true, displayName: "Status Effect", category: "Requirement", description: "The status effect that must exist on the entity" ) ]
        public Reference< StatusEffectAttributes > StatusEffect
        {
            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            get => mStatusEffect;
            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            set => mStatusEffect = value;
        }
        
        [ PropertyMetadata( true, displayName: "Stack Count Operation", category: "Requirement", description: "The comparison method to use for the stack count" ) ]
        public OperationType StackCountOperation
        {
            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            get => mStackCountOperation;
            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            set => mStackCountOperation = value;
        }
        
        /// <summary>
        /// The value the chosen comparison runs against; the operation is set separately in
        /// StackCountOperation.
        /// </summary>
        [ PropertyMetadata( true, displayName: "Stack Count", category: "Requirement", description: "Value to run the stack count operation against" ) ]
        public int StackCount
        {
            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            get => mStackCount;
            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            set => mStackCount = value;
        }
    }
}
