/*
 * Configuration for an AI requirement that pairs a tag with a population limit and a proportion,
 * each with its own comparison operation. It holds settings only and does not evaluate them.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	[AttributeType(false)]
	public sealed class AIAntiArmyRequirement : RequirementBase {
		/// <summary>
		/// Both comparisons default to greater-than-or-equal against zero thresholds, and the tag
		/// starts as an empty reference that [RequiredReference] flags as needing to be set.
		/// </summary>
		public AIAntiArmyRequirement() {
			Tag = Reference.GetEmptyReference<Tag>();
			PopulationOperation = OperationType.GreaterThanOrEqualTo;
			ProportionOperation = OperationType.GreaterThanOrEqualTo;
			Proportion = Real.Zero;
			LimitPopulation = 0;
		}

		[PropertyMetadata(true, "Limit Population", "Requirement", "target population achieve limit than trigger anti strategy")]
		public int LimitPopulation { get; set; }
		
		[PropertyMetadata(true, "Population Operation", "Requirement", "Operation to use")]
		public OperationType PopulationOperation { get; set; }
		
		[PropertyMetadata(true, "Proportion", "Requirement", "This represent the proportion that tag will represente in the enemy army composition ")]
		public Real Proportion { get; set; }
		
		[PropertyMetadata(true, "Proportion Operation", "Requirement", "Operation to use")]
		public OperationType ProportionOperation { get; set; }
		
		[RequiredReference]
		[PropertyMetadata(true, "Tag", "Requirement", "The tag to look for in the AI entity tracker")]
		public Reference<Tag> Tag { get; set; }
	}
}
