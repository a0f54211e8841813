/*
 * Configuration for a requirement that lists circular areas as wrapped position attributes; per
 * its metadata, meeting any one area is enough.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Collections.Generic;

namespace Carbon.Simulation {
	[AttributeType(false)]
	public sealed class PositionRequirement : RequirementBase {
		/// <summary>
		/// The list starts empty, not null, with room for one area.
		/// </summary>
		public PositionRequirement() {
			PosToCheckCollection = new List<PositionAttributeWrapper>(1);
		}
		[PropertyMetadata(true, "Access Only Areas Collection (or logic)", "Access Only Area", "This collection contains the areas that players could access. Or logic is applied here. Players only need to meet one listed requirement")]
		public List<PositionAttributeWrapper> PosToCheckCollection { get; set; }
	}
}
