/*
 * Data types for a circular position check: PositionAttribute gives an integer centre, a radius
 * and a flag for whether to check it. PositionAttributeWrapper holds a reference to one so that
 * PositionRequirement can keep a list of them.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation {
	[AttributeType(false)]
	public class PositionAttribute : ObjectBase {
		/// <summary>
		/// The centre and radius are whole numbers, so the circle can only be set at integer
		/// coordinates and sizes.
		/// </summary>
		[PropertyMetadata(true, "X value of the center", "Circle Property", "The position check is a circle, this parameter represents the x value of the center of the circle")]
		public int CenterXValue { get; set; }

		[PropertyMetadata(true, "Y value of the center", "Circle Property", "The position check is a circle, this parameter represents the y value of the center of the circle")]
		public int CenterYValue { get; set; }

		[PropertyMetadata(true, "Radius", "Circle Property", "The position check is a circle, this parameter represents the radius of the circle")]
		public int Radius { get; set; }

		/// <summary>
		/// This flag decides whether this circle takes part in the check at all.
		/// </summary>
		[PropertyMetadata(true, "Need Check", "Check Property", "This bool decides whether this attribute will be checked")]
		public bool CheckOrNot { get; set; }
	}

	/// <summary>
	/// Wraps a single required reference to a PositionAttribute, which lets lists hold the
	/// attribute by reference.
	/// </summary>
	public sealed class PositionAttributeWrapper {
		[RequiredReference]
		[PropertyMetadata(true, "Position Attribute", "Reference", "This is the Position Attribute Reference the Wrapper will store")]
		public Reference<PositionAttribute> PosAttribute { get; set; }
	}
}
