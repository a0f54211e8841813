using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// CSV row for the cost in one inventory resource.
	/// </summary>
	public struct InventoryCostCSVEntry : IAttributeCSVEntry<InventoryCost>, IAttributeCSVEntry
	{
		public static readonly InventoryCostCSVEntry kDefault;
		public string InventoryID;
		/// <summary>
		/// Whole units only, unlike capacity, which uses fixed-point Real.
		/// </summary>
		public int Amount;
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
		static InventoryCostCSVEntry()
		{
			throw null;
		}
	}
}
