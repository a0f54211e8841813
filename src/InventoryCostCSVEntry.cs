/*
 * One cost column named after its inventory, e.g. "Wood Amount", holding a whole-number amount
 * formatted in invariant culture.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public struct InventoryCostCSVEntry : IAttributeCSVEntry<InventoryCost>, IAttributeCSVEntry
	{
		public static readonly InventoryCostCSVEntry kDefault;
		public string InventoryID;
		public int Amount;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return string.Concat(InventoryID, " ", nameof(Amount));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return Amount.ToString(CultureInfo.InvariantCulture);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static InventoryCostCSVEntry()
		{
			// With the empty ID this default's header is " Amount" and its row is "0".
			kDefault = new InventoryCostCSVEntry { InventoryID = string.Empty, Amount = 0 };
		}
	}
}
