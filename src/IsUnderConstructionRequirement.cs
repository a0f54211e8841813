/*
 * Configuration for a requirement that names one tag to look up in the AI entity tracker.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	[AttributeType(false)]
	public sealed class IsUnderConstructionRequirement : RequirementBase {
		[RequiredReference]
		[PropertyMetadata(true, "Tag", "Requirement", "The tag to look for in the AI entity tracker")]
		public Reference<Tag> Tag { get; set; }
	}
}
