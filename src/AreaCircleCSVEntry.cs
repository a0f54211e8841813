using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// CSV row for a circular area; Radius is its only exported value.
	/// </summary>
	public struct AreaCircleCSVEntry : IAttributeCSVEntry<AreaBase>, IAttributeCSVEntry
	{
		/// <summary>
		/// Default row, set up by the static constructor.
		/// </summary>
		public static readonly AreaCircleCSVEntry kDefault;
		public float Radius;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			throw null;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static AreaCircleCSVEntry()
		{
			throw null;
		}
	}
}
