/*
 * One capacity column whose header is named after its inventory, e.g. "Wood Maximum". The row
 * holds the maximum as a Real.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public struct InventoryCapacityCSVEntry : IAttributeCSVEntry<InventoryCapacityAttributes>, IAttributeCSVEntry
	{
		public static readonly InventoryCapacityCSVEntry kDefault;
		public string InventoryID;
		public Real Maximum;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return string.Concat(InventoryID, " ", nameof(Maximum));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return Maximum.ToString();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static InventoryCapacityCSVEntry()
		{
			// With the empty ID this default's header is " Maximum". The loadout exporter reads
			// only its Maximum, as the starting value for every inventory column.
			kDefault = new InventoryCapacityCSVEntry { InventoryID = string.Empty, Maximum = Real.Zero };
		}
	}
}
