using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// CSV row for the capacity of one inventory.
	/// </summary>
	public struct InventoryCapacityCSVEntry : IAttributeCSVEntry<InventoryCapacityAttributes>, IAttributeCSVEntry
	{
		public static readonly InventoryCapacityCSVEntry kDefault;
		public string InventoryID;
		/// <summary>
		/// Fixed-point Real, not float, so the value matches simulation values exactly.
		/// </summary>
		public Real Maximum;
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
		static InventoryCapacityCSVEntry()
		{
			throw null;
		}
	}
}
