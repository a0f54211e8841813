/*
 * Holds a rectangle's length as one CSV column named Length, printed in invariant culture. Rows
 * for rectangular areas therefore carry a different header from circle, cone and ring rows.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct AreaRectCSVEntry : IAttributeCSVEntry<AreaBase>, IAttributeCSVEntry
	{
		public float Length;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return nameof(Length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return Length.ToString(CultureInfo.InvariantCulture);
		}
	}
}
