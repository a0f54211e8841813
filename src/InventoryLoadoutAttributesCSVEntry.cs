using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// CSV row listing capacities for every inventory type.
	/// </summary>
	public struct InventoryLoadoutAttributesCSVEntry : IAttributeCSVEntry<InventoryLoadoutAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Not readonly, so this default can be reassigned.
		/// </summary>
		public static InventoryLoadoutAttributesCSVEntry kDefault;
		public Collection<InventoryCapacityCSVEntry> Inventories;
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
