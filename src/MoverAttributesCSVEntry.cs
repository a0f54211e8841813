using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// CSV row holding a unit's top movement speed.
	/// </summary>
	public struct MoverAttributesCSVEntry : IAttributeCSVEntry<MoverAttributes>, IAttributeCSVEntry
	{
		public static readonly MoverAttributesCSVEntry kDefault;
		public float MaximumSpeed;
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
		static MoverAttributesCSVEntry()
		{
			throw null;
		}
	}
}
