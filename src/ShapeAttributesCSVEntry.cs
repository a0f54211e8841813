/*
 * One CSV column, Radius, holding a shape's radius as an invariant-culture float, so 1.25 prints
 * as "1.25" whatever the machine's locale.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct ShapeAttributesCSVEntry : IAttributeCSVEntry<ShapeAttributes>, IAttributeCSVEntry
	{
		public static readonly ShapeAttributesCSVEntry kDefault;
		public float Radius;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return nameof(Radius);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return Radius.ToString(CultureInfo.InvariantCulture);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static ShapeAttributesCSVEntry()
		{
			// Row written when an entity has no shape data: Radius 0.
			kDefault = new ShapeAttributesCSVEntry { Radius = 0f };
		}
	}
}
