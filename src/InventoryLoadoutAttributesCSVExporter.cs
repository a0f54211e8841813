/*
 * Exports a loadout as one capacity column per inventory type in the database, so every row has
 * the same columns whatever the entity carries. Initialize loads the inventory types, sorts them
 * by ordinal name and builds the shared default entry. GetEntry then starts every column at the
 * default capacity and overwrites the inventories the loadout lists. Initialize must run first,
 * because GetEntry reads InventoryTypes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class InventoryLoadoutAttributesCSVExporter : AttributeCSVExporterBase<InventoryLoadoutAttributes>
	{
		/// <summary>
		/// Built in the static constructor from CompareByInventoryName and used by Initialize to
		/// order the columns.
		/// </summary>
		public static IComparer<InventoryAttributes> InventoryIDByAlphabetical;
		public Collection<InventoryAttributes> InventoryTypes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int CompareByInventoryName(InventoryAttributes a, InventoryAttributes b)
		{
			// Ordinal comparison gives a culture-independent column order; "B" sorts before "a"
			// because uppercase character codes are lower.
			return string.CompareOrdinal(a.Name, b.Name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Initialize(IEditableAttributeDatabase db)
		{
			InventoryTypes = db.GetAll<InventoryAttributes>();
			InventoryTypes.Sort(InventoryIDByAlphabetical);
			// The row of an entity without a loadout: every inventory at its default capacity.
			InventoryLoadoutAttributesCSVEntry.kDefault = GetEntry(this, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<InventoryLoadoutAttributes> GetCSVEntry(AttributeCSVExporterService service, InventoryLoadoutAttributes obj)
		{
			return GetEntry(this, obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static InventoryLoadoutAttributesCSVEntry GetEntry(InventoryLoadoutAttributesCSVExporter exporter, InventoryLoadoutAttributes obj)
		{
			var entry = new InventoryLoadoutAttributesCSVEntry { Inventories = new Collection<InventoryCapacityCSVEntry>(exporter.InventoryTypes.Count) };
			for (int i = 0; i < exporter.InventoryTypes.Count; ++i)
			{
				entry.Inventories.Add(new InventoryCapacityCSVEntry { InventoryID = exporter.InventoryTypes[i].Name, Maximum = InventoryCapacityCSVEntry.kDefault.Maximum });
			}

			// A null loadout, or one with no inventory list, keeps every column at the default
			// maximum.
			if (obj?.Inventories == null)
			{
				return entry;
			}

			foreach (InventoryCapacityAttributes capacity in obj.Inventories)
			{
				// A capacity for an inventory that is not in the sorted list gets index -1 and is
				// skipped. If two capacities name the same inventory, the later one's maximum
				// remains.
				int index = exporter.InventoryTypes.IndexOf(capacity.Inventory.Target);
				if (index >= 0)
				{
					entry.Inventories[index].Maximum = capacity.Maximum;
				}
			}

			return entry;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static InventoryLoadoutAttributesCSVExporter()
		{
			InventoryIDByAlphabetical = Comparer<InventoryAttributes>.Create(CompareByInventoryName);
		}
	}
}
