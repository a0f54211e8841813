using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// CSV row holding a unit's sight range.
	/// </summary>
	public struct SightAttributesCSVEntry : IAttributeCSVEntry<SightAttributes>, IAttributeCSVEntry
	{
		public static readonly SightAttributesCSVEntry kDefault;
		public float SightRange;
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
		static SightAttributesCSVEntry()
		{
			throw null;
		}
	}
}
