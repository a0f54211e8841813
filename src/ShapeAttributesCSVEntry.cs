using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// CSV row for a shape; only Radius is exported.
	/// </summary>
	public struct ShapeAttributesCSVEntry : IAttributeCSVEntry<ShapeAttributes>, IAttributeCSVEntry
	{
		public static readonly ShapeAttributesCSVEntry kDefault;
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
		static ShapeAttributesCSVEntry()
		{
			throw null;
		}
	}
}
