/*
 * Configuration for an AI requirement that compares a population proportion with a chosen
 * operation. It has no evaluation logic of its own.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation {
	[AttributeType(false)]
	public sealed class AIGroupRunAwayToBaseRequiement : RequirementBase {
		/// <summary>
		/// Starts at a zero proportion compared with greater-than-or-equal.
		/// </summary>
		public AIGroupRunAwayToBaseRequiement() {
			PopulationProportion = Real.Zero;
			ProportionOperation = OperationType.GreaterThanOrEqualTo;
		}
		[PropertyMetadata(true, "Population Proportion", "Requirement", "This represent the proportion that tag will represente in the enemy army composition ")]
		public Real PopulationProportion { get; set; }
		
		[PropertyMetadata(true, "Proportion Operation", "Requirement", "Operation to use")]
		public OperationType ProportionOperation { get; set; }
	}
}
