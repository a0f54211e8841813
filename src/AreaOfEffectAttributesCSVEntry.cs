/*
 * Wraps whichever shape entry was picked for the area and forwards both header and value to it.
 * Its column name therefore follows the shape: Radius for circles, cones and rings, and Length for
 * rectangles.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct AreaOfEffectAttributesCSVEntry : IAttributeCSVEntry<AreaOfEffectAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Used when there is no area of effect: the header is Radius and the value is "0".
		/// </summary>
		public static readonly AreaOfEffectAttributesCSVEntry kDefault;
		public IAttributeCSVEntry<AreaBase> Area;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return Area.GetCSVHeader();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return Area.ToCSVString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static AreaOfEffectAttributesCSVEntry()
		{
			kDefault = new AreaOfEffectAttributesCSVEntry { Area = AreaCircleCSVEntry.kDefault };
		}
	}
}
