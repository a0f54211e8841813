using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// CSV row for a cone area; only Radius is exported.
	/// </summary>
	public struct AreaConeCSVEntry : IAttributeCSVEntry<AreaBase>, IAttributeCSVEntry
	{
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
	}
}
