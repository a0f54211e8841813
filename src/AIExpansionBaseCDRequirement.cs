/*
 * Configuration for an AI requirement that holds a single cooldown, in seconds, for ordering an
 * expansion base.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation {
	[AttributeType(false)]
	public sealed class AIExpansionBaseCDRequirement : RequirementBase {
		/// <summary>
		/// ValueRange keeps the cooldown at zero or above.
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(true, "Expansion Base Order Cool Down Time(sec)", "Status", "The amount of time AI shecdle task of construction expansion base.")]
		public Real CoolDownTime { get; set; }
	}
}
