/*
 * Configuration for an AI requirement that counts tracked entities with any of several tags near a
 * headquarters, compares the count with an operation, and can target the main headquarters.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	[AttributeType(false)]
	public sealed class AIBuildingNearByHQTrackerRequirement : RequirementBase {
		[RequiredReference]
		[PropertyMetadata(true, "Tags", "Requirement", "The tag to look for in the AI entity tracker")]
		public Reference<Tag>[] Tags { get; set; }
		
		[PropertyMetadata(true, "Is It The Main HQ", "Requirement", "Is It The Main HQ")]
		public bool IsMainHQ { get; set; }

		[PropertyMetadata(true, "Operation", "Requirement", "Operation to use")]
		public OperationType Operation { get; set; }

		[PropertyMetadata(true, "Count", "Requirement", "The count of entities of the given tag to satisfy the requirement.")]
		public int Count { get; set; }

		/// <summary>
		/// Tags starts as a shared empty array rather than null. The defaults ask for a count
		/// exactly equal to zero on a headquarters that is not the main one.
		/// </summary>
		public AIBuildingNearByHQTrackerRequirement() {
			Tags = Core.Collections.EmptyArray<Reference<Tag>>.Empty;
			Operation = OperationType.EqualTo;
			Count = 0;
			IsMainHQ = false;
		}
	}
}
