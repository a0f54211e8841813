/*
 * One CSV column, SightRange, holding how far an entity sees as an invariant-culture float, e.g.
 * "12.5".
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct SightAttributesCSVEntry : IAttributeCSVEntry<SightAttributes>, IAttributeCSVEntry
	{
		public static readonly SightAttributesCSVEntry kDefault;
		public float SightRange;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return nameof(SightRange);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return SightRange.ToString(CultureInfo.InvariantCulture);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static SightAttributesCSVEntry()
		{
			// Row written for entities without sight data: SightRange 0.
			kDefault = new SightAttributesCSVEntry { SightRange = 0f };
		}
	}
}
