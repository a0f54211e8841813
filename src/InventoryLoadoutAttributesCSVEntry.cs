/*
 * Joins one capacity entry per inventory type into a single comma-separated group. Header and row
 * are built by the same index loop, so names and values line up by position.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public struct InventoryLoadoutAttributesCSVEntry : IAttributeCSVEntry<InventoryLoadoutAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Not readonly because the loadout exporter's Initialize assigns it once the inventory
		/// types are known.
		/// </summary>
		public static InventoryLoadoutAttributesCSVEntry kDefault;
		public Collection<InventoryCapacityCSVEntry> Inventories;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			string[] headers = new string[Inventories.Count];
			// With zero inventories both this method and ToCSVString return an empty string.
			for (int i = 0; i < Inventories.Count; ++i)
			{
				headers[i] = Inventories[i].GetCSVHeader();
			}

			return string.Join(", ", headers);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			string[] values = new string[Inventories.Count];
			for (int i = 0; i < Inventories.Count; ++i)
			{
				values[i] = Inventories[i].ToCSVString();
			}

			return string.Join(", ", values);
		}
	}
}
