/*
 * Declares a data-only requirement whose three properties, a tag, an operation and a count,
 * describe a check against the AI entity tracker; the class itself performs no check.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class AIEntityTrackerRequirement : RequirementBase
    {
        [RequiredReference]
        [PropertyMetadata(
            userFacing: true,
            "Tag",
            "Requirement",
            "The tag to look for in the AI entity tracker"
        )]
        public Reference<Tag> Tag { get; set; }

        [PropertyMetadata(userFacing: true, "Operation", "Requirement", "Operation to use")]
        public OperationType Operation { get; set; }

        /// <summary>
        /// Count is the figure that, per its description, the number of entities with Tag is
        /// measured against under Operation.
        /// </summary>
        [PropertyMetadata(
            userFacing: true,
            "Count",
            "Requirement",
            "The count of entities of the given tag to satisfy the requirement."
        )]
        public int Count { get; set; }
    }
}
