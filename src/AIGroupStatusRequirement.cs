/*
 * A requirement on an AI group with two independent settings, one about the group's target and one
 * about its destination. Each is stored as an AIGroupStatusState and exposed through a property
 * that carries editor metadata. The class holds only these values.
 */
using Carbon.Core;
using Carbon.Attributes;
using Carbon.Core.Entities;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public class AIGroupStatusRequirement : RequirementBase
    {
        [PropertyMetadata(true, "Target", "Status", "If set to true, the requirements passes if the the AIGroup has a target. If set to false, the requirement passes if the AI Group does not have a target. If set to either, then the target state is not evaluated.")]
        public AIGroupStatusState HasTarget
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mHasTarget; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mHasTarget = value; }
        }
        /// <summary>
        /// This field holds the enum's zero value until it is set in data.
        /// </summary>
        private AIGroupStatusState mHasTarget;

        [PropertyMetadata(true, "Destination", "Status", "If set to true, the requirement passes if the AIGroup has a destination. If set to false, the requirement passes if the AIGroup does not have a destination. If set to either, AI Group destination is not evaluated.")]
        public AIGroupStatusState HasDestination
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mHasDestination; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mHasDestination = value; }
        }
        /// <summary>
        /// This is set independently of mHasTarget, so a requirement can constrain the destination
        /// alone.
        /// </summary>
        private AIGroupStatusState mHasDestination;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIGroupStatusRequirement() { }
    }
}
