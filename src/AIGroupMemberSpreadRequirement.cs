/*
 * A requirement that stores one distance, MaxSpread, as a Real. The class holds only this setting,
 * which the editor shows under the Spread name in the Requirement category.
 */
using Carbon.Core;
using Carbon.Attributes;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class AIGroupMemberSpreadRequirement : RequirementBase
    {
        [PropertyMetadata(true, "Spread", "Requirement", "The maximum distance between an entity and the farthest entity of the group to their respective destinations. If the entity is in the spread distance, the requirement succeeds.")]
        public Real MaxSpread
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mMaxSpread; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mMaxSpread = value; }
        }
        /// <summary>
        /// This field holds the default Real value until it is set.
        /// </summary>
        private Real mMaxSpread;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIGroupMemberSpreadRequirement() { }
    }
}
