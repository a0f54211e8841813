/*
 * Holds a ring's outer radius in a column named Radius, so ring rows line up with circle and cone
 * rows. The float prints in invariant culture.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public struct AreaRingCSVEntry : IAttributeCSVEntry<AreaBase>, IAttributeCSVEntry
	{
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
	}
}
