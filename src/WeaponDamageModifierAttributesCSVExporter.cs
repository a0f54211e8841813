using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Exports damage modifiers in a fixed armor-type order so that columns line up across every
	/// weapon.
	/// </summary>
	public sealed class WeaponDamageModifierAttributesCSVExporter : AttributeCSVExporterBase<WeaponDamageModifierAttributes>
	{
		/// <summary>
		/// Sorts armor types by name so that column order stays stable between runs.
		/// </summary>
		public static IComparer<ArmorTypeAttributes> ArmorTypeByAlphabetical;
		/// <summary>
		/// Armor types gathered by Initialize; GetEntry callers pass this exporter so rows use the
		/// same list.
		/// </summary>
		public Collection<ArmorTypeAttributes> ArmorTypes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int CompareByArmorTypeName(ArmorTypeAttributes a, ArmorTypeAttributes b)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Initialize(IEditableAttributeDatabase db)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<WeaponDamageModifierAttributes> GetCSVEntry(AttributeCSVExporterService service, WeaponDamageModifierAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponDamageModifierAttributesCSVEntry GetEntry(WeaponDamageModifierAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeaponDamageModifierAttributesCSVExporter()
		{
			throw null;
		}
	}
}
