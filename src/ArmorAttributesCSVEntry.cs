using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// CSV row for a unit's armor type and amount.
	/// </summary>
	public struct ArmorAttributesCSVEntry : IAttributeCSVEntry<ArmorAttributes>, IAttributeCSVEntry
	{
		public static readonly ArmorAttributesCSVEntry kDefault;
		public string ArmorType;
		public float ArmorAmount;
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
		static ArmorAttributesCSVEntry()
		{
			throw null;
		}
	}
}
