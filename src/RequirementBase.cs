/*
 * Base for the requirement data types. RelativeEntity lets a requirement test an entity related to
 * the subject instead of the subject itself, and RequirementValidator resolves it through
 * FindRelativeEntity before dispatching. FailureReason names the reason given when the requirement
 * is not satisfied.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class RequirementBase : ObjectBase
    {
        [PropertyMetadata(true, "Relative Entity", "Requirement Config", "Optional retargeting of the subject entity.")]
        public EntityRelationDescription RelativeEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Failure Reason", "Result", "The failure reason when the requirement is not satisfied.")]
        public Reference<FailureID> FailureReason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
