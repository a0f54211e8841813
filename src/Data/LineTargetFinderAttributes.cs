/*
 * Configures a line-shaped target finder by pointing at a rectangle's attributes and reporting its
 * own type as the finder type.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using System;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// The attribute object that defines the behaviour of a rectangle shaped area of effect.
	/// </summary>
	[AttributeType(AssetBundle = BundleDatabase.Gameplay, OverridesAreNotAllowed = true)]
	public class LineTargetFinderAttributes : TargetFinderAttributesBase
	{
		[RequiredReference]
		[PropertyMetadata(true, "Area Rect Attributes", "Targeting", "The Area Rect Attributes of the line.")]
		public Reference<AreaRectAttributes> AreaRectAttributes { get; set; }

		/// <summary>
		/// Starts with a default-constructed reference, which the RequiredReference attribute
		/// expects to be filled.
		/// </summary>
		public LineTargetFinderAttributes() : base()
		{
			AreaRectAttributes = new Reference<AreaRectAttributes>();
		}

		/// <summary>
		/// Overrides the base to name this class itself.
		/// </summary>
		public override Type GetTargetFinderType()
		{
			return ReflectionTypeHelpers.GetType<LineTargetFinderAttributes>.kType;
		}
	}
}
