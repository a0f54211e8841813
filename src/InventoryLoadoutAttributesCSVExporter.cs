using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Exports inventory loadouts with one column group per inventory type in a stable order.
	/// </summary>
	public sealed class InventoryLoadoutAttributesCSVExporter : AttributeCSVExporterBase<InventoryLoadoutAttributes>
	{
		/// <summary>
		/// Sorts inventory types by ID so that column order stays the same between runs.
		/// </summary>
		public static IComparer<InventoryAttributes> InventoryIDByAlphabetical;
		/// <summary>
		/// Inventory types gathered in Initialize; rows follow this order.
		/// </summary>
		public Collection<InventoryAttributes> InventoryTypes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int CompareByInventoryName(InventoryAttributes a, InventoryAttributes b)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Initialize(IEditableAttributeDatabase db)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<InventoryLoadoutAttributes> GetCSVEntry(AttributeCSVExporterService service, InventoryLoadoutAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static InventoryLoadoutAttributesCSVEntry GetEntry(InventoryLoadoutAttributesCSVExporter exporter, InventoryLoadoutAttributes obj)
		{
			throw null;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static InventoryLoadoutAttributesCSVExporter()
		{
			throw null;
		}
	}
}
