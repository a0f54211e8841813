/*
 * Holds one shape radius as a single CSV column named Radius. It is written in invariant culture,
 * so a value such as 2.5 never becomes "2,5".
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public struct AreaCircleCSVEntry : IAttributeCSVEntry<AreaBase>, IAttributeCSVEntry
	{
		/// <summary>
		/// Zero-radius entry returned for shapes of any unlisted type and used inside the empty
		/// area-of-effect entry.
		/// </summary>
		public static readonly AreaCircleCSVEntry kDefault;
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
		static AreaCircleCSVEntry()
		{
			kDefault = new AreaCircleCSVEntry { Radius = 0f };
		}
	}
}
